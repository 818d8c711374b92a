/*
 * Checks a license key and keeps the resulting license in a file named per machine and per site.
 * Authenticate formats the file name with the computer ID from
 * UCommerceAuthenticatedLicenseProvider and tries the installed license first. Only when none is
 * found does it authenticate the key with the server and install the result. One static provider
 * and one embedded parameter block are shared by every call.
 */
using System;
using System.IO;
using System.Linq;
using Infralution.Licensing;
using System.Web.Hosting;



namespace Wellenix.Licensing
{
    sealed class LicensingAuthenticationService
    {
        static readonly AuthenticatedLicenseProvider Provider = new UCommerceAuthenticatedLicenseProvider();
        /// <summary>
        /// The same parameter block goes to both GetLicense and AuthenticateKey, so reading an
        /// installed license and authenticating a new key share one definition.
        /// </summary>
        private const string LICENSE_PARAMETERS = @"<AuthenticatedLicenseParameters>
	              <EncryptedLicenseParameters>
	                <ProductName>Wellenix</ProductName>
	                <RSAKeyValue>
	                  <Modulus>pWWt1NvOUL1ZPcgj7SChtNNa1368i6iHDkznpfs9TEDL1UtPuQyAPxDNU2sLGFIQZo1sbd6GKw9MPu+zEyPKeb17oLWQfX3ttFcz7FlF41LVrLw+d+e/lPQIkrM5s3rE0Hg8Q60Ax4sVHyw2bETGM064WF2ll0YaogH+p5wnQFU=</Modulus>
	                  <Exponent>AQAB</Exponent>
	                </RSAKeyValue>
	                <DesignSignature>nnQM9xCAzFd5nTy84U4it6aeY+20mDH6cKuY6l7NJxH1TNWihB7vS8HV6Ifd8vZOxtUzjqZlcDPD5kEmC2t2eO2z8+GajkrVyHomrdAXemX3XN6R7/7ywjLP1kcorjyyc8dsb88hH/+08v07XZEWf0WkdQhj6BwLW0U+jHK47rU=</DesignSignature>
	                <RuntimeSignature>BEtK619ZM5B08t769B2c6ppeKEKkXBWU0jD5X5IKY+6D/ry/0PBZ4Fmrc6QO5o6NPc6MNPeuzzrpIZweKIKsjiM3HKJ5MaKp14QYlAnNYXtnrDn7JvE0+WrUGrWfAFNDtnA2+10tQGErG/cqTpFHxpOBC8M7T6USLLFuLfssRzM=</RuntimeSignature>
	                <KeyStrength>7</KeyStrength>
	                <ShortSerialNo>False</ShortSerialNo>
	              </EncryptedLicenseParameters>
	              <AuthenticationServerURL>https://licensing.ucommerce.net/AuthenticationService.asmx</AuthenticationServerURL>
	              <ServerRSAKeyValue>
	                <Modulus>sxIWNW0AhHKqxAeqWggWDB7NOUqTIKg2wzwTMEOH/xtxK0GEU2H7/V9FKMfS5XFMRrZcrCU6GM1Ut7/KOMZNdujQzlWbaqJtJ/i1aIRi/+bKswIo2Wl9wGSrQVBuNGH1Q9vuuxDCEKDBxYlnBSWRMqhrMaBbLiH5Ct5ThrhNOvU=</Modulus>
	                <Exponent>AQAB</Exponent>
	              </ServerRSAKeyValue>
	            </AuthenticatedLicenseParameters>";

        /// <summary>
        /// productInfo stays empty unless the result is Valid. A too-many-authentications error
        /// maps to AuthenticationsExceeded, and any other exception from installing propagates.
        /// </summary>
        internal LicenseStatus Authenticate(string licenseFileName, string key, out string productInfo)
        {
            productInfo = string.Empty;
            // The name is resolved once here, so InstallLicense receives an already formatted
            // name.
            licenseFileName = GetLicenseFileName(licenseFileName);
            var license = Provider.GetLicense(LICENSE_PARAMETERS, licenseFileName, true);
            if (license == null)
            {
                try
                {
                    license = InstallLicense(licenseFileName, key);
                }
                catch (AuthenticationsExceededException)
                {
                    return LicenseStatus.AuthenticationsExceeded;
                }
            }

            // Still null means AuthenticateKey returned no license for the key.
            if (license == null)
                return LicenseStatus.InvalidKey;
            productInfo = license.ProductInfo;
            return LicenseStatus.Valid;
        }


        private bool TimeToRecheckAuthenticationWithServer(string licenseFileName)
        {
            return File.GetCreationTime(GetLicenseFileName(licenseFileName)).DayOfWeek == DateTime.Now.DayOfWeek;
        }

        private string GetLicenseFileName(string licenseFileName)
        {
            // The name is a format string whose {0} takes the computer ID. For example,
            // 'license-{0}.lic' on machine WEB01 with site Shop becomes 'license-WEB01-Shop.lic'.
            // A name without {0} is used unchanged, and stray braces throw FormatException.
            return string.Format(licenseFileName, Provider.GetComputerID());
        }

        internal AuthenticatedLicense InstallLicense(string licenseFileName, string key)
        {
            var license = Provider.AuthenticateKey(LICENSE_PARAMETERS, key);

            // Only a license that authenticated is written to the file.
            if (license != null)
                Provider.InstallLicense(licenseFileName, license);
            return license;
        }
    }

    sealed class UCommerceAuthenticatedLicenseProvider : AuthenticatedLicenseProvider
    {
        public override string GetComputerID()
        {
            // The machine name and hosting site name are joined by a dash, so sites on one machine
            // get distinct IDs and license files.
            return string.Concat(Environment.MachineName, "-", HostingEnvironment.SiteName);
        }
    }
}
