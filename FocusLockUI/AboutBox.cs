/*
 * Shows a fixed-size dialog with the product name and the version of the running assembly. The
 * version is filled in after the designer layout is built, and OK closes the dialog.
 */
using System.Reflection;
using System.Windows.Forms;

namespace FocusLockUI
{
    /// <summary>
    /// Help > About: the program's name and version.
    /// </summary>
    internal class AboutBox : Form
    {
        private Label ProductLabel;
        private Label VersionLabel;
        private Button OKButton;

        internal AboutBox()
        {
            InitializeComponent();
            // Read at run time from the assembly that holds this code, so each build shows its own
            // version without editing the form.
            VersionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void OKButton_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.ProductLabel = new System.Windows.Forms.Label();
            this.VersionLabel = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ProductLabel
            // 
            this.ProductLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.ProductLabel.Location = new System.Drawing.Point(12, 12);
            this.ProductLabel.Name = "ProductLabel";
            this.ProductLabel.Size = new System.Drawing.Size(260, 24);
            this.ProductLabel.TabIndex = 0;
            this.ProductLabel.Text = "FocusLock";
            // 
            // VersionLabel
            // 
            this.VersionLabel.Location = new System.Drawing.Point(12, 44);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(260, 20);
            this.VersionLabel.TabIndex = 1;
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(197, 76);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 2;
            this.OKButton.Text = "OK";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // AboutBox
            // 
            this.AcceptButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(284, 111);
            this.Controls.Add(this.ProductLabel);
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.Text = "About FocusLock";
            this.ResumeLayout(false);
        }
    }
}
