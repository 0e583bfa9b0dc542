using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using FocusLockUI.Properties;

namespace Jalrobex
{
    /// <summary>
    /// Help > Check for Updates: reads the newest version of a product from the update address
    /// (the setting UpdateAddress, a text file named after the product holding its version) and
    /// tells the user whether it is newer than the running one. A failure reaches the caller.
    /// </summary>
    public class NewVersionChecker
    {
        public void CheckForNewVersion(Assembly assembly, string productName, bool showWhenCurrent, Icon icon)
        {
            Version running = assembly.GetName().Version;
            Version newest = new Version(ReadNewestVersion(productName));
            if (newest > running)
            {
                ShowResult(productName, "Version " + newest + " of " + productName + " is available. You are running version " + running + ".", icon);
            }
            else if (showWhenCurrent)
            {
                ShowResult(productName, productName + " is up to date (version " + running + ").", icon);
            }
        }

        private static string ReadNewestVersion(string productName)
        {
            var request = WebRequest.Create(new Uri(new Uri(Settings.Default.UpdateAddress), productName + ".txt"));
            request.Timeout = 5000;
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd().Trim();
            }
        }

        private static void ShowResult(string productName, string text, Icon icon)
        {
            using (var form = new Form())
            {
                var label = new Label { Text = text, Location = new Point(12, 12), Size = new Size(300, 40) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(237, 60) };
                form.Controls.Add(label);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.Icon = icon;
                form.Text = productName + " Update Check";
                form.ClientSize = new Size(324, 95);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ShowDialog();
            }
        }
    }
}
