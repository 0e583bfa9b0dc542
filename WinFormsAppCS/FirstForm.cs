/*
 * Collects registration details, checks the licence key against the name and e-mail, then checks
 * activation against the displayed computer id. Only if both checks pass does it store the details
 * in the FocusLock application settings. Each failed step shows a message and returns, leaving the
 * stored settings untouched. Both checks build their key template from
 * FocusLockMainForm.CreateLicenseKeyTemplate, so the two must agree with the keys issued.
 */
using System;
using System.Windows.Forms;
using FocusLockUI;
using SoftActivate.Licensing;

namespace WinFormsAppCS
{
    /// <summary>
    /// The registration window: shows this computer's id and takes the user's name, e-mail,
    /// licence key and activation key. Only a licence the licensing client accepts is stored, under
    /// the names Program.Main reads.
    /// </summary>
    public class FirstForm : Form
    {
        private Label ComputerIdLabel;
        private TextBox ComputerIdBox;
        private Label UserNameLabel;
        private TextBox UserNameBox;
        private Label UserEmailLabel;
        private TextBox UserEmailBox;
        private Label LicenseKeyLabel;
        private TextBox LicenseKeyBox;
        private Label ActivationKeyLabel;
        private TextBox ActivationKeyBox;
        private Button RegisterButton;
        private Button CloseButton;

        public FirstForm()
        {
            InitializeComponent();
            // The id is shown read-only and is reused for activation and for storage, so the
            // stored hardware id is always the one that was activated.
            ComputerIdBox.Text = GetUniqueComputerID.GetComputerID.getID();
        }

        private void RegisterButton_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty, and every value is trimmed the same way
            // wherever it is used or stored.
            if (UserNameBox.Text.Trim() == "" || UserEmailBox.Text.Trim() == "" ||
                LicenseKeyBox.Text.Trim() == "" || ActivationKeyBox.Text.Trim() == "")
            {
                MessageBox.Show("Please fill in your name, e-mail, licence key and activation key.", "Registration");
                return;
            }

            // The name and e-mail are set as validation data, so a key passes only with the exact
            // registration name and e-mail it was issued for.
            var validator = new KeyValidator(FocusLockMainForm.CreateLicenseKeyTemplate(), LicenseKeyBox.Text.Trim());
            validator.SetValidationData("RegistrationName", UserNameBox.Text.Trim());
            validator.SetValidationData("RegistrationEmail", UserEmailBox.Text.Trim());
            if (!validator.IsKeyValid())
            {
                MessageBox.Show("The licence key is not valid for this name and e-mail.", "Registration");
                return;
            }

            // Activation takes the validator's validation data along with the computer id and
            // activation key; a key that passed the first check can still fail here.
            var client = new CustomHardwareIdLicensingClient(FocusLockMainForm.CreateLicenseKeyTemplate(), LicenseKeyBox.Text.Trim(),
                validator.QueryValidationData(null), ComputerIdBox.Text, ActivationKeyBox.Text.Trim());
            if (!client.IsLicenseValid())
            {
                // The client's LicenseStatus is shown so the user can tell why activation failed.
                MessageBox.Show("The licence could not be activated (" + client.LicenseStatus + ").", "Registration");
                return;
            }

            var settings = new AppSettings("FocusLock");
            // Loaded first so that other stored properties survive the Save below.
            settings.Load();
            settings.SetProperty("UserName", UserNameBox.Text.Trim());
            settings.SetProperty("UserEmail", UserEmailBox.Text.Trim());
            settings.SetProperty("LicenseKey", LicenseKeyBox.Text.Trim());
            settings.SetProperty("ActivationKey", ActivationKeyBox.Text.Trim());
            settings.SetProperty("ActivationHardwareId", ComputerIdBox.Text);
            settings.Save();
            // The licence is only stored here, not applied to this run, so the user is asked to
            // restart.
            MessageBox.Show("Thank you for registering FocusLock. Please start FocusLock again.", "Registration");
            Close();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.ComputerIdLabel = new System.Windows.Forms.Label();
            this.ComputerIdBox = new System.Windows.Forms.TextBox();
            this.UserNameLabel = new System.Windows.Forms.Label();
            this.UserNameBox = new System.Windows.Forms.TextBox();
            this.UserEmailLabel = new System.Windows.Forms.Label();
            this.UserEmailBox = new System.Windows.Forms.TextBox();
            this.LicenseKeyLabel = new System.Windows.Forms.Label();
            this.LicenseKeyBox = new System.Windows.Forms.TextBox();
            this.ActivationKeyLabel = new System.Windows.Forms.Label();
            this.ActivationKeyBox = new System.Windows.Forms.TextBox();
            this.RegisterButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ComputerIdLabel
            // 
            this.ComputerIdLabel.Location = new System.Drawing.Point(12, 15);
            this.ComputerIdLabel.Name = "ComputerIdLabel";
            this.ComputerIdLabel.Size = new System.Drawing.Size(100, 20);
            this.ComputerIdLabel.Text = "Computer ID:";
            // 
            // ComputerIdBox
            // 
            this.ComputerIdBox.Location = new System.Drawing.Point(118, 12);
            this.ComputerIdBox.Name = "ComputerIdBox";
            this.ComputerIdBox.ReadOnly = true;
            this.ComputerIdBox.Size = new System.Drawing.Size(250, 20);
            this.ComputerIdBox.TabStop = false;
            // 
            // UserNameLabel
            // 
            this.UserNameLabel.Location = new System.Drawing.Point(12, 45);
            this.UserNameLabel.Name = "UserNameLabel";
            this.UserNameLabel.Size = new System.Drawing.Size(100, 20);
            this.UserNameLabel.Text = "Name:";
            // 
            // UserNameBox
            // 
            this.UserNameBox.Location = new System.Drawing.Point(118, 42);
            this.UserNameBox.Name = "UserNameBox";
            this.UserNameBox.Size = new System.Drawing.Size(250, 20);
            this.UserNameBox.TabIndex = 0;
            // 
            // UserEmailLabel
            // 
            this.UserEmailLabel.Location = new System.Drawing.Point(12, 75);
            this.UserEmailLabel.Name = "UserEmailLabel";
            this.UserEmailLabel.Size = new System.Drawing.Size(100, 20);
            this.UserEmailLabel.Text = "E-mail:";
            // 
            // UserEmailBox
            // 
            this.UserEmailBox.Location = new System.Drawing.Point(118, 72);
            this.UserEmailBox.Name = "UserEmailBox";
            this.UserEmailBox.Size = new System.Drawing.Size(250, 20);
            this.UserEmailBox.TabIndex = 1;
            // 
            // LicenseKeyLabel
            // 
            this.LicenseKeyLabel.Location = new System.Drawing.Point(12, 105);
            this.LicenseKeyLabel.Name = "LicenseKeyLabel";
            this.LicenseKeyLabel.Size = new System.Drawing.Size(100, 20);
            this.LicenseKeyLabel.Text = "Licence key:";
            // 
            // LicenseKeyBox
            // 
            this.LicenseKeyBox.Location = new System.Drawing.Point(118, 102);
            this.LicenseKeyBox.Name = "LicenseKeyBox";
            this.LicenseKeyBox.Size = new System.Drawing.Size(250, 20);
            this.LicenseKeyBox.TabIndex = 2;
            // 
            // ActivationKeyLabel
            // 
            this.ActivationKeyLabel.Location = new System.Drawing.Point(12, 135);
            this.ActivationKeyLabel.Name = "ActivationKeyLabel";
            this.ActivationKeyLabel.Size = new System.Drawing.Size(100, 20);
            this.ActivationKeyLabel.Text = "Activation key:";
            // 
            // ActivationKeyBox
            // 
            this.ActivationKeyBox.Location = new System.Drawing.Point(118, 132);
            this.ActivationKeyBox.Name = "ActivationKeyBox";
            this.ActivationKeyBox.Size = new System.Drawing.Size(250, 20);
            this.ActivationKeyBox.TabIndex = 3;
            // 
            // RegisterButton
            // 
            this.RegisterButton.Location = new System.Drawing.Point(212, 165);
            this.RegisterButton.Name = "RegisterButton";
            this.RegisterButton.Size = new System.Drawing.Size(75, 23);
            this.RegisterButton.TabIndex = 4;
            this.RegisterButton.Text = "Register";
            this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new System.Drawing.Point(293, 165);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 5;
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // FirstForm
            // 
            this.AcceptButton = this.RegisterButton;
            this.ClientSize = new System.Drawing.Size(384, 201);
            this.Controls.Add(this.ComputerIdLabel);
            this.Controls.Add(this.ComputerIdBox);
            this.Controls.Add(this.UserNameLabel);
            this.Controls.Add(this.UserNameBox);
            this.Controls.Add(this.UserEmailLabel);
            this.Controls.Add(this.UserEmailBox);
            this.Controls.Add(this.LicenseKeyLabel);
            this.Controls.Add(this.LicenseKeyBox);
            this.Controls.Add(this.ActivationKeyLabel);
            this.Controls.Add(this.ActivationKeyBox);
            this.Controls.Add(this.RegisterButton);
            this.Controls.Add(this.CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FirstForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FocusLock Registration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
