using System;
using System.Linq;
using System.Windows.Forms;
using SoftActivate.Licensing;
using System.Security.Cryptography;
using System.Reflection;
using GetUniqueComputerID;
using WinFormsAppCS;

namespace FocusLockUI
{
    static class Program
    {

        private static LicenseTemplate CreateLicenseKeyTemplate()
        {
            LicenseTemplate template = new LicenseTemplate
            {
                CharactersPerGroup = 5,
                NumberOfGroups = 5,
                SignatureSize = 109, // this is a value set by SET when generating client library
            };

            // template's public key
            template.SetPublicKeyCertificate("YOUR_PUBLIC_KEY_CERTIFICATE");

            template.DataSize = 16;
            // AddDataField takes sizes and offsets in bits. ProductID uses bits 0-1 and
            // ExpirationDate uses bits 2-15, which together fill the 16-bit DataSize.
            template.AddDataField("ProductID", LicenseKeyFieldType.Integer, 2, 0); // ProductID will be stored either as unsigned16 integer
            template.AddDataField("ExpirationDate", LicenseKeyFieldType.Date14, 14, 2); // LicenseExpirationDate will be uint(3) or can be 14 bits per template file SET generated for you

            //ValidationFields
            template.AddValidationField("RegistrationName", LicenseKeyFieldType.String, 800, 0);
            // The e-mail follows the name at bit offset 800, so each validation string gets 800
            // bits. The same name and e-mail must be supplied when the key is checked.
            template.AddValidationField("RegistrationEmail", LicenseKeyFieldType.String, 800, 800);

            return template;
        }

        private static DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // The 4-byte value at offset 60 of the file gives the position of the PE header. The
            // header must start within the 2048 bytes read above.
            int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
            // The linker timestamp sits 8 bytes into the PE header, as seconds since 1970 UTC. It
            // is converted to local time below.
            int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.ToLocalTime();
            return dt;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);


            string strTrialKey = "YOUR-TRIAL-LICENSE-KEY"; //The key value corresponding to the trial license.

            AppSettings settings = new AppSettings("FocusLock");
            settings.Load();

            // These three values are saved at activation. If any one is empty, the user is treated
            // as a first-time user and only the registration window runs.
            string keyFromSettings = settings.GetProperty("LicenseKey");
            string hardId = settings.GetProperty("ActivationHardwareId");

            //Check to see if this is the first time the user has run this version of FocusLock.
            if (string.IsNullOrEmpty(settings.GetProperty("ActivationKey")) || string.IsNullOrEmpty(hardId) || string.IsNullOrEmpty(keyFromSettings))
            {
                //First time user, start the registration form which will allow the user to validate
                //or just close the registration form and join as a trial user. 
                FirstForm reg = new FirstForm();

                // Exceptions from the registration window are swallowed. In this branch the main
                // form is never started afterwards.
                try
                {
                    Application.Run(reg);
                }
                catch
                { 
                }
            }
            else //If this is not the first time the user has run this version id
            {
                string licenseStatus = "NOT REGISTERED";
                bool runApp = false;
                DateTime dtNow = new DateTime();

                //If the user is registered
                if (!string.IsNullOrEmpty(settings.GetProperty("ActivationKey")) && !string.IsNullOrEmpty(settings.GetProperty("ActivationHardwareId")) && !string.IsNullOrEmpty(settings.GetProperty("LicenseKey")) && !string.IsNullOrEmpty(settings.GetProperty("UserName")) && !string.IsNullOrEmpty(settings.GetProperty("UserEmail")))
                {
                    // This stays null when the key fails validation against the stored name and
                    // e-mail. The licensing client then receives null validation data.
                    byte[] createdLicenseKeyValidationData = null;
                    //Check the license that was saved during validation.
                    KeyValidator kv = new KeyValidator(CreateLicenseKeyTemplate(), settings.GetProperty("LicenseKey"));
                    kv.SetValidationData("RegistrationName", settings.GetProperty("UserName"));
                    kv.SetValidationData("RegistrationEmail", settings.GetProperty("UserEmail"));
                    if (kv.IsKeyValid())
                    {
                        createdLicenseKeyValidationData = kv.QueryValidationData(null);
                    }
                    var lc = new CustomHardwareIdLicensingClient(CreateLicenseKeyTemplate(), settings.GetProperty("LicenseKey"), createdLicenseKeyValidationData, settings.GetProperty("ActivationHardwareId"), settings.GetProperty("ActivationKey"));


                    if(!lc.IsLicenseValid())
                    {
                        dtNow = lc.LicenseExpirationDate;
                        licenseStatus = "INVALID LICENSE ";
                        // The trial key is handled before the switch, so an expired trial never
                        // gets the build-date grace period that paid licenses get.
                        if (settings.GetProperty("LicenseKey") == strTrialKey && lc.LicenseStatus == LICENSE_STATUS.LICENSE_STATUS_EXPIRED)
                        {
                            MessageBox.Show("Your trial period has expired. You will need to purchase a license key from Jalrobex to continue.");
                            FirstForm first = new FirstForm();
                            Application.Run(first);
                            return;
                        }

                        switch (lc.LicenseStatus)
                        {
                            // An expired paid license still runs builds linked no later than one
                            // year after its expiration date. A newer build is refused and the
                            // registration window opens.
                            case LICENSE_STATUS.LICENSE_STATUS_EXPIRED:
                                licenseStatus += "(expired on " + lc.LicenseExpirationDate.Month + "/" + lc.LicenseExpirationDate.Day + "/" + lc.LicenseExpirationDate.Year + ")";
                                {
                                    //Only updates built within a year of the license expiration may run.
                                    if (RetrieveLinkerTimestamp() > dtNow.AddYears(1))
                                    {
                                        MessageBox.Show("Your license has expired and cannot be used to load this update. You can revert back to an update made prior to your license expiration.\n" + licenseStatus + "\nBuild date: " + RetrieveLinkerTimestamp());
                                        FirstForm first = new FirstForm();
                                        Application.Run(first);
                                        return;
                                    }
                                    else
                                    {
                                        runApp = true; //If the user still has access to the update anyway, run the app.
                                        break; //Get out of the switch.
                                    }
                                }

                            // Every status other than expired shows the reason and opens the
                            // registration window without starting the main form.
                            case LICENSE_STATUS.LICENSE_STATUS_INVALID_ACTIVATION_KEY:
                                licenseStatus += "(invalid activation key)"; 
                                MessageBox.Show(licenseStatus);
                                {
                                    FirstForm first = new FirstForm();
                                    Application.Run(first);
                                    return;
                                }
                                
                            case LICENSE_STATUS.LICENSE_STATUS_INVALID_HARDWARE_ID:
                                licenseStatus += "(invalid hardware id)"; 
                                MessageBox.Show(licenseStatus);
                                {
                                    FirstForm first = new FirstForm();
                                    Application.Run(first);
                                    return;
                                }
                                
                            default:
                                licenseStatus += "(unknown reason)"; 
                                MessageBox.Show(licenseStatus);
                                {
                                    FirstForm first = new FirstForm();
                                    Application.Run(first);
                                    return;
                                }
                        }

                    }
                    else
                    {
                        // Only this path and the expired-within-grace path set runApp, and runApp
                        // is what starts the main form.
                        runApp = true;
                        dtNow = lc.LicenseExpirationDate;
                        // Days truncates toward zero, so 1 is added. For example, an expiry 10.5
                        // days from now gives Days = 10 and shows "11 days remaining".
                        if (settings.GetProperty("LicenseKey") == strTrialKey)
                            licenseStatus = "TRIAL (" + (1 + (dtNow - DateTime.UtcNow).Days) + " days remaining)";
                        else
                            licenseStatus = "REGISTERED";
                    }
                }
                else //This user has not yet registered or decided to run a trial version.
                {
                    // Stored activation data is present but the user name or e-mail is missing.
                    // The registration window opens and runApp stays false.
                    FirstForm first = new FirstForm();
                    try
                    {
                        Application.Run(first);
                    }
                    catch
                    {
                        //Something may have gone wrong getting the registration object
                    }
                }

                //if the licese is valid run the main app.
                if (runApp)//Run the app only if the license validates.
                {
                    try
                    {
                        Application.Run(new FocusLockMainForm());
                    }
                    catch (Exception ex)
                    {
                        // The message is shown first, then the exception is written to the event
                        // log, and the application ends once Main returns.
                        MessageBox.Show("FocusLock must close do to the following error: \n\n" + ex.Message + "\n\nCheck the event log for more details");
                        Jalrobex.EventLogger.LogMessage(ex);
                    }
                }
            }

        }
    }



    class CustomHardwareIdLicensingClient : LicensingClient
    {
        /// <summary>
        /// Initializes a new instance of the licensing client. This version of the constructor is prefered for soft tokens 
        /// (computer unique ids) because it allows the hardware fingerprint to be explicitly specified in the constructor. In the standard 
        /// constructor a custom method for retrieving the hardware fingerprint has to be implemented (see also the overriden GetCurrentHardwareId 
        /// function). 
        /// </summary>
        /// <param name="licensingServiceUrl">If null or empty the default SET licensing web service URL will be used.</param>
        /// <param name="keyTemplate">License key template.</param>
        /// <param name="licenseKey">License key.</param>
        /// <param name="licenseKeyValidationData">If license key was validated you can pass the returned validation data to be checked with licensing web service.</param>
        /// <param name="productId">Id of your product as registered on SoftActivate website.</param>
        /// <param name="hardwareId">Hardware fingerprint of the machine (e.g. unique computer id).</param>
        /// <param name="activationKey">Activation key.</param>
        public CustomHardwareIdLicensingClient(string licensingServiceUrl, LicenseTemplate keyTemplate, string licenseKey, byte[] licenseKeyValidationData, int productId) : base(licensingServiceUrl, keyTemplate, licenseKey, licenseKeyValidationData, productId) { }
        public CustomHardwareIdLicensingClient(LicenseTemplate keyTemplate, string licenseKey, byte[] licenseKeyValidationData, string hardwareId, string activationKey) : base(keyTemplate, licenseKey, licenseKeyValidationData, hardwareId, activationKey) { }

        /// <summary>
        /// The fingerprint reported to the licensing client comes from the same generator that
        /// MatchCurrentHardwareId compares against.
        /// </summary>
        public override string GetCurrentHardwareId()
        {
            return GetUniqueComputerID.GetComputerID.getID();
        }

        public override bool MatchCurrentHardwareId(string hardwareId)
        {
            // The stored activation fingerprint is compared with a tolerance rather than exactly,
            // so small changes in the generated computer ID still match.
            return (CalcLevenshteinDistance(hardwareId, GetUniqueComputerID.GetComputerID.getID()));
        }

        private static bool CalcLevenshteinDistance(string a, string b)
        {
            // A missing stored or current ID never matches, so an empty fingerprint cannot pass
            // activation.
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                return false;
 
            // IDs of different length are rejected outright, even if they are only one insertion
            // apart. So the distance is only computed between equal-length strings.
            if(a.Length != b.Length)
                return false;
 
            int lengthA = a.Length;
            int lengthB = b.Length;
            var distances = new int[lengthA + 1, lengthB + 1];
            // First column: turning an i-character prefix of a into an empty string takes i
            // deletions.
            for (int i = 0; i <= lengthA; distances[i, 0] = i++) ;
            // First row: building a j-character prefix of b from nothing takes j insertions.
            for (int j = 0; j <= lengthB; distances[0, j] = j++) ;
            
            for (int i = 1; i <= lengthA; i++)
            {
                for (int j = 1; j <= lengthB; j++)
                {          
                    // Substitution is free only when the characters are equal; the other two
                    // options below are a deletion or an insertion, each costing 1.
                    int cost = b[j - 1] == a[i - 1] ? 0 : 1;
                    distances[i, j] = Math.Min(
                        Math.Min(distances[i - 1, j] + 1, distances[i, j - 1] + 1),
                        distances[i - 1, j - 1] + cost
                        );
                }
            }
            // Two equal-length IDs count as the same machine when fewer than 6 single-character
            // edits separate them. For example, 20-character IDs that differ in 5 positions match,
            // and IDs that differ in 6 do not.
            return distances[lengthA, lengthB] < 6;
        }
    }

}
