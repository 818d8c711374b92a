// Stand-in for the Infralution licensing library and its authentication server (licence server):
// no installed licence is ever found and every key is refused.
using System;
using System.IO;

namespace Infralution.Licensing
{
    public class AuthenticatedLicense
    {
        public string ProductInfo { get; set; }
    }

    public class AuthenticationsExceededException : Exception
    {
    }

    public class AuthenticatedLicenseProvider
    {
        /// <summary>No installed licence can be verified here, so none is found.</summary>
        public AuthenticatedLicense GetLicense(string licenseParameters, string licenseFile, bool validate)
        {
            return null;
        }

        /// <summary>The licence server refuses every key.</summary>
        public AuthenticatedLicense AuthenticateKey(string licenseParameters, string authenticationKey)
        {
            return null;
        }

        public void InstallLicense(string licenseFile, AuthenticatedLicense license)
        {
            File.WriteAllText(licenseFile, license.ProductInfo);
        }

        public virtual string GetComputerID()
        {
            return Environment.MachineName;
        }
    }
}
