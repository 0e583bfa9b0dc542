/*
 * Checks the program's start and its registration against the licence file and the stored
 * activation settings. StartProgram runs Program.Main on a thread of its own, so a test can close
 * the registration window and then join that thread to see the program end. Each test deletes the
 * licence file first, so a licence left behind by another test cannot let the main window open.
 * The hardware id test checks how far an activation id may differ from this computer's id and
 * still match.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FocusLockUI;
using WinFormsAppCS;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// The start and the licence: without a valid licence only the registration window opens.
    /// </summary>
    public class LicenceTests
    {
        private static readonly string LicenceFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Optec\Licenses\FocusLock.xml";

        private static Thread StartProgram()
        {
            // Program is looked up by its full name in the UI assembly and its Main is called from
            // there.
            var thread = new Thread(() => Ui.Call(typeof(FocusLockMainForm).Assembly.GetType("FocusLockUI.Program"), "Main")) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment. The thread is a background thread,
            // so it cannot keep the test process alive if Main never returns.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        private static int MainWindows()
        {
            return Application.OpenForms.OfType<FocusLockMainForm>().Count();
        }

        [Fact]
        public void StartWithoutAValidLicenceOpensOnlyTheRegistrationWindow()
        {
            GC.KeepAlive(Ui.Frames);
            File.Delete(LicenceFile);
            // The count taken before the start lets the last assertion show that no second main
            // window was opened.
            int mainWindows = MainWindows();
            Thread program = StartProgram();
            Ui.Close(Ui.WaitForForm<FirstForm>());
            // Join waits at most 10 seconds, and false means Main was still running.
            Assert.True(program.Join(10000), "the program did not end with the registration window");
            Assert.False(CheckLicense.CheckLicenseFile());

            var stored = new AppSettings("FocusLock");
            stored.Load();
            // Every activation field gets a value and the hardware id is this computer's own. The
            // start therefore gets past the empty-field check and fails on the key itself.
            foreach (string name in new[] { "UserName", "UserEmail", "LicenseKey", "ActivationKey", "ActivationHardwareId" })
                stored.SetProperty(name, name == "ActivationHardwareId" ? GetUniqueComputerID.GetComputerID.getID() : "made-up " + name);
            stored.Save();
            try
            {
                program = StartProgram();
                // With the made-up keys, the start reports an invalid licence before it shows the
                // registration window.
                Assert.StartsWith("INVALID LICENSE", Ui.Answer());
                Ui.Close(Ui.WaitForForm<FirstForm>());
                Assert.True(program.Join(10000), "the program went on past the registration window");
                Assert.False(CheckLicense.CheckLicenseFile());
                Assert.Equal(mainWindows, MainWindows());
            }
            finally
            {
                // The licence file is deleted even on failure, so no later test inherits it.
                File.Delete(LicenceFile);
            }
        }

        [Fact]
        public void RegistrationRefusesAnEmptyFieldAndAMadeUpKey()
        {
            File.Delete(LicenceFile);
            IAsyncResult license = Ui.BeginClick(Ui.Main, "licenseToolStripMenuItem");
            FirstForm form = Ui.WaitForForm<FirstForm>();
            Ui.Do(() => Ui.Field<TextBox>(form, "UserNameBox").Text = "A. Astronomer");
            Ui.Do(() => Ui.Field<TextBox>(form, "UserEmailBox").Text = "a@example.org");
            Ui.Do(() => Ui.Field<TextBox>(form, "LicenseKeyBox").Text = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY");
            // The activation key box is still empty here, so Register is refused.
            Ui.BeginClick(form, "RegisterButton");
            Assert.Contains("Please fill in", Ui.Answer());

            Ui.Do(() => Ui.Field<TextBox>(form, "ActivationKeyBox").Text = "12345");
            Ui.BeginClick(form, "RegisterButton");
            Assert.Contains("not valid", Ui.Answer());
            // A refused key leaves the registration window open.
            Assert.True(form.Visible);
            Ui.Close(form);
            Ui.End(license);
            // Nothing is written to the licence file while the key is refused.
            Assert.False(File.Exists(LicenceFile));
        }

        [Fact]
        public void HardwareIdMatchAllowsASmallDifferenceOnly()
        {
            var client = new CustomHardwareIdLicensingClient(FocusLockMainForm.CreateLicenseKeyTemplate(), "key", null, "id", "activation");
            string id = GetUniqueComputerID.GetComputerID.getID();
            char[] near = id.ToCharArray();
            // Each of the first five characters becomes Z, or Y where it already was Z, so all
            // five differ from the id. For example, "AZ3KQ" becomes "ZYZZZ".
            for (int i = 0; i < 5; i++) near[i] = near[i] == 'Z' ? 'Y' : 'Z';
            char[] far = (char[])near.Clone();
            // far also changes index 6, giving six differing characters; index 5 keeps its value.
            // The test needs an id of at least seven characters.
            far[6] = far[6] == 'Z' ? 'Y' : 'Z';

            // The id must be the same on every call, or matching against it would mean nothing.
            Assert.Equal(id, GetUniqueComputerID.GetComputerID.getID());
            Assert.True(client.MatchCurrentHardwareId(id));
            // Five differing characters still match, and six do not.
            Assert.True(client.MatchCurrentHardwareId(new string(near)));
            Assert.False(client.MatchCurrentHardwareId(new string(far)));
            // An id one character shorter does not match.
            Assert.False(client.MatchCurrentHardwareId(id.Substring(1)));
        }
    }
}
