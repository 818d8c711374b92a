using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using UCommerce.Infrastructure;
using UCommerce.Infrastructure.Logging;
using UCommerce.Licensing;

namespace Wellenix.Licensing
{
    /// <summary>
    /// Checks the licence once per application start and writes banners into the response when the
    /// licence is missing, invalid or exceeded. One instance is kept per request in
    /// HttpContext.Items.
    /// </summary>
    public sealed class LicensingService
    {
        internal LicensingService() : this(ObjectFactory.Instance.Resolve<ILoggingService>())
        {

        }

        internal LicensingService(ILoggingService loggingService)
        {
            LoggingService = loggingService;
        }

        private ILoggingService LoggingService { get; set; }
        /// <summary>
        /// These paths are resolved when the instance is built, so it can only be created while
        /// HttpContext.Current is set.
        /// </summary>
        private readonly string KEY_FILENAME = HttpContext.Current.Server.MapPath("~/Wellenix.key");
        private readonly string LICENSE_FILENAME = HttpContext.Current.Server.MapPath("~/{0}-wellenix.lic");
        private readonly string DELI_LICENSE_FILENAME = HttpContext.Current.Server.MapPath("~/bin/wellenix.lic");
        /// <summary>
        /// Per instance, and one instance lives per request, so the banner check runs at most once
        /// per request.
        /// </summary>
        private bool WasRunOnceDuringRequest { get; set; }
        private string Key
        {
            get
            {
                if (File.Exists(KEY_FILENAME))
                    return File.ReadAllText(KEY_FILENAME);

                return "";
            }
        }

        private const decimal CURRENT_VERSION = (decimal)1.0;
        private static bool LicenseIsValid { get; set; }
        internal static LicenseType LicenseType { get; private set; }
        internal static LicenseStatus LicenseStatus { get; private set; }
        internal static string ProductInfo { get; private set; }
        internal static string LicenseExceededMessage { get; private set; }
        internal static bool LicenseExceeded { get; private set; }
        /// <summary>
        /// Fresh keys on each app start, used only for HttpContext.Items, so they cannot clash with
        /// other items.
        /// </summary>
        private static readonly Guid _key = Guid.NewGuid();
        private static readonly Guid _key2 = Guid.NewGuid();
        private static bool AuthenticatedLicenseOncePerAppStart { get; set; }
        private static object _padLock = new object();

        private void AuthenticateLicenseInternal()
        {
            if (WasRunOnceDuringRequest)
                return;

            WasRunOnceDuringRequest = true;
            LoadLicense();
            // Local requests without a key file, handler or service paths, staging-like hosts,
            // back office URLs and JSON/XML requests get no banner. The licence is still loaded
            // first.
            if ((IsLocalRequest() && KeyFileNotPresent()) || IsIgnoredPath() || IsBackendPath() || IsServiceRequest()) return;
            if (LicenseExceeded && LicenseIsValid) HttpContext.Current.Response.Write(string.Format("<div style=\"background-color:#F1B72D;color:#1C1C1C;font-size:20px;text-align:center;padding:5px;\">uCommerce {0} license exceeded: " + LicenseExceededMessage + "</div>", LicenseType));
            if (!LicenseIsValid) HttpContext.Current.Response.Write("<div style=\"background-color:#53ACCA;color:#1C1C1C;font-size:20px;text-align:center;padding:5px;\">uCommerce Developer Edition</div>");
        }

        private void LoadLicense()
        {
            // Double-checked under the lock, so only one thread authenticates while others wait or
            // skip.
            if (!AuthenticatedLicenseOncePerAppStart)
            {
                lock (_padLock)
                {
                    if (AuthenticatedLicenseOncePerAppStart)
                        return;
                    
                    try
                    {
                        // The flag stays false here, so a missing or empty key file is looked for
                        // again on every request.
                        if (string.IsNullOrEmpty(Key))
                            return;

                        string productInfo;
                        LicenseStatus result = new LicensingAuthenticationService().Authenticate(LICENSE_FILENAME, Key, out productInfo);
                        LicenseStatus = result;
                        ProductInfo = productInfo;

                        // Set before the checks that follow, which can clear it again when the
                        // licence is exceeded or an exception is thrown.
                        AuthenticatedLicenseOncePerAppStart = true;
                        LicenseIsValid = result == LicenseStatus.Valid;

                        decimal version = 0;
                        if (LicenseIsValid)
                        {
                            version = GetVersion(productInfo);
                            // A valid key for an older major version is treated as invalid. For
                            // example, 0.9 is less than 1.0.
                            LicenseIsValid = version >= CURRENT_VERSION;
                        }

                        string message = null;
                        LicenseExceeded = LicenseRestrictions.Exceeded(ref message);
                        LicenseExceededMessage = message;
                        // An exceeded licence forces another authentication on the next request,
                        // so the banner goes away once usage drops.
                        if (LicenseExceeded)
                            AuthenticatedLicenseOncePerAppStart = false;

                        if (LicenseIsValid)
                        {
                            LoggingService.Log<LicensingService>(string.Format("Wellenix {0} license is valid.", LicenseType));
                        }
                        else if (result == LicenseStatus.AuthenticationsExceeded)
                        {
                            LoggingService.Log<LicensingService>("Wellenix license has exceeded the number of activations available. Please make sure to only install your key in your production environment.");
                        }
                        else
                        {
                            LoggingService.Log<LicensingService>(string.Format("Wellenix license is '{0}'. Key is for version {1} expected {2}.", result, version, CURRENT_VERSION));
                        }
                    }
                    catch (Exception exception)
                    {
                        // Failure leaves the flag false, so the next request retries.
                        AuthenticatedLicenseOncePerAppStart = false;
                        LoggingService.Log<LicensingService>(string.Format("Error durring evaluation of license. LicenseStatus: '{0}' productInfo from license: '{1}'", LicenseStatus, ProductInfo ?? ""));
                        LoggingService.Log<LicensingService>(exception);
                    }
                }
            }
        }

        /// <summary>
        /// The version is the first comma-separated field of productInfo. For example, "1.2,x"
        /// gives 1.2. A first field that can't be parsed gives 1.0.
        /// </summary>
        private decimal GetVersion(string productInfo)
        {
            decimal result = 0;
            string version = productInfo.Split(',')[0].ToLower();
            if (decimal.TryParse(version, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out result))
                return result;
            else
                return (decimal)1.0;
        }

        private string GetCmsVersion(string productInfo)
        {
            var productInformations = productInfo.Split(',');
            // Two fields count as Umbraco. With three or more, the third field names the CMS.
            if (productInformations.Count() == 2)
                return "Umbraco";
            else if (productInformations.Count() > 2)
                return productInformations[2];
            else
                return string.Empty;

        }

        private bool IsLocalRequest()
        {
            return HttpContext.Current.Request.IsLocal;
        }

        private bool KeyFileNotPresent()
        {
            return (!File.Exists(KEY_FILENAME));
        }

        private bool IsIgnoredPath()
        {
            bool filter1 = Regex.IsMatch(HttpContext.Current.Request.Path, @".*\.axd.*|.*\.ashx.*|.*asmx.*|.*\.svc.*", RegexOptions.IgnoreCase);
            // Hosts that look like staging, demo, test or dev never show banners.
            bool filter2 = Regex.IsMatch(HttpContext.Current.Request.Url.Host, @".*stage.*|.*staging.*|.*preview.*|.*demo.*|.*uat\..*|.*developer.*|.*\.local|test\..*|dev\..*", RegexOptions.IgnoreCase);

            return (filter1 || filter2);
        }

        private bool IsServiceRequest()
        {
            // No Accept header means this is not treated as a service request.
            if (HttpContext.Current.Request.AcceptTypes == null || HttpContext.Current.Request.AcceptTypes.Length == 0)
                return false;

            return new string[] { "application/json", "application/xml" }.Any(x => HttpContext.Current.Request.AcceptTypes.Contains(x) || HttpContext.Current.Request.ContentType.Contains(x));
        }

        /// <summary>
        /// Matches the full URL, including the query, against Umbraco, uCommerce and Sitecore back
        /// office addresses.
        /// </summary>
        private bool IsBackendPath()
        {
            var sb = new StringBuilder();
            sb.Append(".*\\/Trees/.*Tree\\/Index\\/.*");
            sb.Append("|.*/packages/ucommerce/.*");
            sb.Append(@"|.*\#a=uCommerce$");
            sb.Append(@"|.*\/ucommerce\/.*\.aspx");
            sb.Append(@"|.*\#uCommerce$");


            sb.Append("|.*/create.aspx\\?nodeid=.*");
            sb.Append("|.*/sitecore/shell/.*"); //most sitecore back office requests
            sb.Append("|.*/shell/Applications/Content Editor.aspx?.*"); //sitecore not as slim
            sb.Append("|.*/Content Manager/Execute.aspx?cmd=GetTreeviewChildren/.*");
            string url = HttpContext.Current.Request.Url.ToString();

            return (Regex.IsMatch(url, sb.ToString(), RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Returns true only when the licence is valid. Otherwise the "No active" footer is written
        /// at most once per request, tracked under _key2.
        /// </summary>
        public static bool AuthenticateLicense()
        {
            LicensingService temp = HttpContext.Current.Items[_key] as LicensingService;
            var writeFooter = HttpContext.Current.Items[_key2];

            if (temp == null)
            {
                temp = new LicensingService();
                HttpContext.Current.Items[_key] = temp;
            }

            try
            {
                temp.AuthenticateLicenseInternal();
                if (LicenseIsValid)
                    return true;

                if (writeFooter == null)
                {
                    HttpContext.Current.Response.Write("<div style=\"background-color:#53ACCA;color:#1C1C1C;font-size:20px;text-align:center;padding:5px;\">No active Wellenix License</div>");
                    HttpContext.Current.Items[_key2] = "true";
                }

                return false;
            }
            catch (Exception exception)
            {
                // On an error the footer is written without checking _key2, so it can appear more
                // than once.
                HttpContext.Current.Response.Write("<div style=\"background-color:#53ACCA;color:#1C1C1C;font-size:20px;text-align:center;padding:5px;\">No active Wellenix License</div>");
                ObjectFactory.Instance.Resolve<ILoggingService>().Log<LicensingService>(exception, string.Format("Error authenticating license: {0}", exception.Message));

                return false;
            }
        }
    }

    internal enum LicenseStatus
    {
        InvalidKey,
        Valid,
        AuthenticationsExceeded
    }

    internal class LicenseType
    {
    }

}
