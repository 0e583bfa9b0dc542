/*
 * Displays an error message in a label and its details in a scrollable, read-only text box, in a
 * fixed dialog centred on its owner. OK closes the dialog through its DialogResult, with no
 * handler.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Jalrobex
{
    /// <summary>
    /// Shows an error message with its details in a read-only text box.
    /// </summary>
    public class CustomErrorBox : Form
    {
        private Label MessageLabel;
        private TextBox DetailsBox;
        private Button OKButton;

        public CustomErrorBox(string message, string details)
        {
            InitializeComponent();
            MessageLabel.Text = message;
            DetailsBox.Text = details;
        }

        private void InitializeComponent()
        {
            this.MessageLabel = new System.Windows.Forms.Label();
            this.DetailsBox = new System.Windows.Forms.TextBox();
            this.OKButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // MessageLabel
            // 
            this.MessageLabel.Location = new System.Drawing.Point(12, 9);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(410, 40);
            this.MessageLabel.TabIndex = 0;
            // 
            // DetailsBox
            // 
            this.DetailsBox.Location = new System.Drawing.Point(12, 52);
            this.DetailsBox.Multiline = true;
            this.DetailsBox.Name = "DetailsBox";
            this.DetailsBox.ReadOnly = true;
            this.DetailsBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.DetailsBox.Size = new System.Drawing.Size(410, 150);
            this.DetailsBox.TabIndex = 1;
            // 
            // OKButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Location = new System.Drawing.Point(347, 210);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 2;
            this.OKButton.Text = "OK";
            // 
            // CustomErrorBox
            // 
            this.AcceptButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(434, 243);
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.DetailsBox);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "CustomErrorBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FocusLock Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
