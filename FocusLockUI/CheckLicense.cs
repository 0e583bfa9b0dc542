/*
 * Decides whether the stored FocusLock license is usable, returning true when the licensing client
 * accepts it and in one branch of the expired case. It reads the license key, activation key,
 * activation hardware id, user name and email from the per-product "FocusLock" settings file. The
 * license key, name and email go to a KeyValidator built from the main form's key template. Its
 * validation data, the stored hardware id and the activation key then go to
 * CustomHardwareIdLicensingClient. Missing data, or any other status, yields false.
 */
using System;
using System.Windows.Forms;
using GetUniqueComputerID;
using XMLSettingsFile;

namespace FocusLockUI
{
    public static class CheckLicense
    {

        public static bool CheckLicenseFile()
        {

            AppSettings appSettings;
            string AutoActivators = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";
            appSettings = new AppSettings("FocusLock");
            appSettings.Load();
            string LicKey = appSettings.GetProperty("LicenseKey");
            string HKey3 = appSettings.GetProperty("ActivationHardwareId");

            // GetProperty returns null for an absent element, so a missing or empty activation
            // key, hardware id or license key ends the check before any validation runs.
            if ( string.IsNullOrEmpty(appSettings.GetProperty("ActivationKey")) || string.IsNullOrEmpty(HKey3) || string.IsNullOrEmpty(LicKey))
            {
                return false;

            }

            string licstatus = "NOT REGISTERED";

            // UserName and UserEmail are also required here, because the validator binds the key
            // to them; if either is empty, the else branch returns false.
            if ((string.IsNullOrEmpty(appSettings.GetProperty("ActivationKey")) == false) && ((string.IsNullOrEmpty(appSettings.GetProperty("ActivationHardwareId")) == false)) && ((string.IsNullOrEmpty(appSettings.GetProperty("LicenseKey")) == false)) && ((string.IsNullOrEmpty(appSettings.GetProperty("UserName")) == false)) && ((string.IsNullOrEmpty(appSettings.GetProperty("UserEmail")) == false)))
            {
                byte[] Validation = null;

                SoftActivate.Licensing.KeyValidator Validator = new SoftActivate.Licensing.KeyValidator(FocusLockMainForm.CreateLicenseKeyTemplate(), appSettings.GetProperty("LicenseKey"));
                Validator.SetValidationData("RegistrationName", appSettings.GetProperty("UserName"));
                Validator.SetValidationData("RegistrationEmail", appSettings.GetProperty("UserEmail"));
                // When the key fails validation, Validation stays null and the client still
                // receives that null.
                if (Validator.IsKeyValid())
                {
                    Validation = Validator.QueryValidationData(null);
                }

                CustomHardwareIdLicensingClient client = new CustomHardwareIdLicensingClient(
                        FocusLockMainForm.CreateLicenseKeyTemplate(),
                        appSettings.GetProperty("LicenseKey"),
                        Validation,
                        appSettings.GetProperty("ActivationHardwareId"), appSettings.GetProperty("ActivationKey"));

                

                if (client.IsLicenseValid())
                {
                    return true;
                }
                else
                {
                    licstatus = "INVALID LICENSE ";
                    new WinFormsAppCS.FirstForm();
                    // A stored key equal to the AutoActivators string that has expired returns
                    // false at once, before the status switch.
                    if (appSettings.GetProperty("LicenseKey") == AutoActivators && client.LicenseStatus == SoftActivate.Licensing.LICENSE_STATUS.LS_EXPIRED)
                    {
                        return false;
                    }

                    switch (client.LicenseStatus)
                    {
                        case SoftActivate.Licensing.LICENSE_STATUS.LS_EXPIRED:
                            // The text is month/day/year without zero padding.
                            licstatus = licstatus + "(expired on " +
                                client.LicenseExpirationDate.Month.ToString() + "/" +
                                client.LicenseExpirationDate.Day + "/" +
                                client.LicenseExpirationDate.Year.ToString() + ")";

                            // The expired case returns true only when the linker timestamp is not
                            // after default(DateTime), which is midnight, 1 January of year 1.
                            if (FocusLockMainForm.RetrieveLinkerTimestamp() > new DateTime())
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        // Not activated, revoked and every other status all return false.
                        case SoftActivate.Licensing.LICENSE_STATUS.LS_NOT_ACTIVATED:
                            return false;
                        case SoftActivate.Licensing.LICENSE_STATUS.LS_ACTIVATION_REVOKED:
                            return false;
                        default:
                            return false;
                    }
                }
            }
            else
            {
                
                return false;
            }
        }
    }
}
