/*
 * A fixed-size window that shows a focuser's connection state, position and temperature and sends
 * it relative or absolute moves. Callers pass a focuser to UpdateFocuser, which repaints the
 * status and stores it in myFocuser. The three move buttons read myFocuser and their text box on
 * the UI thread, then run the Move call as a Task. If that task faults, ShowMoveError reports the
 * error back on the UI thread. Closing hides the window instead of disposing it, except at Windows
 * shutdown.
 */
namespace FocusLockUI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using FocuserAccess;
    using System.Threading.Tasks;

    internal class FocuserControl : System.Windows.Forms.Form
    {
        /// <summary>
        /// The focuser that the buttons act on; every UpdateUI call overwrites it, even with null,
        /// and a null here makes each button click do nothing.
        /// </summary>
        private IFocuser myFocuser;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox FocuserStatus;
        private System.Windows.Forms.GroupBox RelativeMove;
        private System.Windows.Forms.GroupBox AbsoluteMove;
        private System.Windows.Forms.Label CurrentPositionLBL;
        private System.Windows.Forms.Label PositionLBL;
        private System.Windows.Forms.Label ConnectedLBL;
        private System.Windows.Forms.Panel ConnectedLight;
        private System.Windows.Forms.Label CurrentTempLBL;
        private System.Windows.Forms.Label TempLBL;
        private System.Windows.Forms.MaskedTextBox RelativeMoveTarget;
        private System.Windows.Forms.Button InBTN, OutBTN;
        private System.Windows.Forms.MaskedTextBox ABSTargetFocuser;
        private System.Windows.Forms.Button MoveBTN;
        private Button CloseBTN;

 
        /// <summary>
        /// The constructor only stores the focuser, so the status keeps its designer defaults (red
        /// light, "No Pos", "No Temp") until UpdateFocuser is called. The move buttons start
        /// enabled and rely on their own Connected check.
        /// </summary>
        internal FocuserControl(IFocuser focuser)
            : base()
        {
            this.InitializeComponent();
            myFocuser = focuser;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only a Windows shutdown lets the form really close; any other reason, CloseBTN
            // included, is cancelled and the form is only hidden, so the same instance and its
            // focuser can be shown again.
            if (e.CloseReason == CloseReason.WindowsShutDown) 
                return;

            e.Cancel = true;
            this.Visible = false;
        }

        #region Update Control  UI

        /// <summary>
        /// Updatge the Focuser Control to reflect the most current information from the focuser. 
        /// This method is used to display the current information from focuser
        /// </summary>
        /// <param name="focuser">pass the focuser as a parameter</param>
        internal void UpdateFocuser(IFocuser focuser)
        {
            // Call this on the UI thread, since UpdateUI sets control properties directly without
            // Invoke.
            UpdateUI(focuser);
        }

        /// <summary>
        /// A property read that throws shows the focuser as lost and disables the move buttons. A
        /// null focuser changes nothing on screen.
        /// </summary>
        private void UpdateUI(IFocuser focuser)
        {
            try
            {
                myFocuser = focuser;
                if (myFocuser != null)
                {
                    if (myFocuser.Connected)
                    {
                        this.ConnectedLight.BackColor = Color.Green;
                        this.CurrentPositionLBL.Text = myFocuser.Position.ToString();
                        // Shows at least two integer digits and one decimal, so a temperature of 5
                        // becomes "05.0".
                        this.CurrentTempLBL.Text = myFocuser.Temperature.ToString("00.0");
                        this.OutBTN.Enabled = true;
                        this.InBTN.Enabled = true;
                        this.MoveBTN.Enabled = true;
                    }
                    else
                    {
                        this.ConnectedLight.BackColor = Color.Red;
                        this.CurrentPositionLBL.Text = "No Pos";
                        this.CurrentTempLBL.Text = "No Temp";
                        this.OutBTN.Enabled = false;
                        this.InBTN.Enabled = false;
                        this.MoveBTN.Enabled = false;
                    }
                }
            }
            catch
            {
                // The labels are not touched here, so they keep the last position and temperature
                // shown before the failing read.
                this.ConnectedLight.BackColor = Color.Red;
                this.OutBTN.Enabled = false;
                this.InBTN.Enabled = false;
                this.MoveBTN.Enabled = false;
            }
        }
        #endregion
        #region Button Handlers

        /// <summary>
        /// Closes Form
        /// </summary>
        private void CloseBTN_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Click event: Moves focuser out by the specified relative position
        /// on a separate thread. 
        /// </summary>
        private void OutBTN_Click(object sender, EventArgs e)
        {
            if (myFocuser != null && myFocuser.Connected)
            {
                // The focuser and the box are read here on the UI thread, before the task starts.
                IFocuser focuser = myFocuser;
                string step = this.RelativeMoveTarget.Text;
                // The task is created unstarted so the fault continuation is attached before it
                // runs; with Position 5000 and box text "000250", Convert.ToInt32 gives 250 and
                // the move goes to 5250.
                Task moveOut = new Task(() =>
                            {
                                // A blank box makes Convert.ToInt32 throw inside the task, and
                                // ShowMoveError shows it.
                                focuser.Move(focuser.Position + Convert.ToInt32(step));
                            });
                // The continuation runs only when the move throws, whether from Convert.ToInt32 or
                // from Move itself, and it runs off the UI thread, which is why ShowMoveError uses
                // BeginInvoke.
                moveOut.ContinueWith(ShowMoveError, TaskContinuationOptions.OnlyOnFaulted);
                moveOut.Start();
            }
        }

        /// <summary>
        /// Click event: Moves focuser in by the specified relative position
        /// on a separate thread.
        /// </summary>
        private void InBTN_Click(object sender, EventArgs e)
        {
            if (myFocuser != null && myFocuser.Connected)
            {
                // Locals keep the task on this focuser and step even if UpdateUI replaces
                // myFocuser before the task runs.
                IFocuser focuser = myFocuser;
                string step = this.RelativeMoveTarget.Text;
                Task moveIn = new Task(() =>
                    {   
                        // Position is read on the worker when the task runs; with Position 5000
                        // and step 250 the target is 4750, and the six-digit mask limits steps to
                        // 0 through 999999.
                        focuser.Move(focuser.Position - Convert.ToInt32(step));
                    });
                moveIn.ContinueWith(ShowMoveError, TaskContinuationOptions.OnlyOnFaulted);
                moveIn.Start();
            }
                
        }

        /// <summary>
        /// Click event: Moves focuser by specified absolute position
        /// on a separate thread.
        /// </summary>
        private void MoveBTN_Click(object sender, EventArgs e)
        {
            if (myFocuser != null && myFocuser.Connected)
            {
                IFocuser focuser = myFocuser;
                // The box holds the absolute target, so "001200" moves to 1200 and no current
                // position is read.
                string target = this.ABSTargetFocuser.Text;
                Task move = new Task(() =>
                    {
                        focuser.Move(Convert.ToInt32(target));
                    });
                move.ContinueWith(ShowMoveError, TaskContinuationOptions.OnlyOnFaulted);
                move.Start();
            }
                
        }

        /// <summary>
        /// Shows on the UI thread why a move started by one of the buttons failed.
        /// </summary>
        private void ShowMoveError(Task move)
        {
            // BeginInvoke posts the message box to the UI thread without blocking the worker;
            // Exception is an AggregateException, so InnerException holds what the Move lambda
            // threw.
            this.BeginInvoke(new MethodInvoker(() => MessageBox.Show(move.Exception.InnerException.Message, "Focuser move failed")));
        }

        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region CODEGEN
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FocuserControl));
            this.FocuserStatus = new System.Windows.Forms.GroupBox();
            this.CurrentTempLBL = new System.Windows.Forms.Label();
            this.TempLBL = new System.Windows.Forms.Label();
            this.CurrentPositionLBL = new System.Windows.Forms.Label();
            this.PositionLBL = new System.Windows.Forms.Label();
            this.ConnectedLBL = new System.Windows.Forms.Label();
            this.ConnectedLight = new System.Windows.Forms.Panel();
            this.RelativeMove = new System.Windows.Forms.GroupBox();
            this.RelativeMoveTarget = new System.Windows.Forms.MaskedTextBox();
            this.InBTN = new System.Windows.Forms.Button();
            this.OutBTN = new System.Windows.Forms.Button();
            this.AbsoluteMove = new System.Windows.Forms.GroupBox();
            this.ABSTargetFocuser = new System.Windows.Forms.MaskedTextBox();
            this.MoveBTN = new System.Windows.Forms.Button();
            this.CloseBTN = new System.Windows.Forms.Button();
            this.FocuserStatus.SuspendLayout();
            this.RelativeMove.SuspendLayout();
            this.AbsoluteMove.SuspendLayout();
            this.SuspendLayout();
            // 
            // FocuserStatus
            // 
            this.FocuserStatus.Controls.Add(this.CurrentTempLBL);
            this.FocuserStatus.Controls.Add(this.TempLBL);
            this.FocuserStatus.Controls.Add(this.CurrentPositionLBL);
            this.FocuserStatus.Controls.Add(this.PositionLBL);
            this.FocuserStatus.Controls.Add(this.ConnectedLBL);
            this.FocuserStatus.Controls.Add(this.ConnectedLight);
            this.FocuserStatus.Location = new System.Drawing.Point(3, 3);
            this.FocuserStatus.Name = "FocuserStatus";
            this.FocuserStatus.Size = new System.Drawing.Size(277, 100);
            this.FocuserStatus.TabIndex = 0;
            this.FocuserStatus.TabStop = false;
            this.FocuserStatus.Text = "Focuser Status";
            // 
            // CurrentTempLBL
            // 
            this.CurrentTempLBL.AutoSize = true;
            this.CurrentTempLBL.Location = new System.Drawing.Point(94, 75);
            this.CurrentTempLBL.Name = "CurrentTempLBL";
            this.CurrentTempLBL.Size = new System.Drawing.Size(51, 13);
            this.CurrentTempLBL.TabIndex = 9;
            this.CurrentTempLBL.Text = "No Temp";
            // 
            // TempLBL
            // 
            this.TempLBL.AutoSize = true;
            this.TempLBL.Location = new System.Drawing.Point(9, 75);
            this.TempLBL.Name = "TempLBL";
            this.TempLBL.Size = new System.Drawing.Size(70, 13);
            this.TempLBL.TabIndex = 8;
            this.TempLBL.Text = "Temperature:";
            // 
            // CurrentPositionLBL
            // 
            this.CurrentPositionLBL.AutoSize = true;
            this.CurrentPositionLBL.Location = new System.Drawing.Point(94, 49);
            this.CurrentPositionLBL.Name = "CurrentPositionLBL";
            this.CurrentPositionLBL.Size = new System.Drawing.Size(42, 13);
            this.CurrentPositionLBL.TabIndex = 7;
            this.CurrentPositionLBL.Text = "No Pos";
            // 
            // PositionLBL
            // 
            this.PositionLBL.AutoSize = true;
            this.PositionLBL.Location = new System.Drawing.Point(32, 49);
            this.PositionLBL.Name = "PositionLBL";
            this.PositionLBL.Size = new System.Drawing.Size(47, 13);
            this.PositionLBL.TabIndex = 6;
            this.PositionLBL.Text = "Position:";
            // 
            // ConnectedLBL
            // 
            this.ConnectedLBL.Location = new System.Drawing.Point(9, 16);
            this.ConnectedLBL.Name = "ConnectedLBL";
            this.ConnectedLBL.Size = new System.Drawing.Size(82, 23);
            this.ConnectedLBL.TabIndex = 5;
            this.ConnectedLBL.Text = "Connected:";
            this.ConnectedLBL.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ConnectedLight
            // 
            this.ConnectedLight.BackColor = System.Drawing.Color.Red;
            this.ConnectedLight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ConnectedLight.Location = new System.Drawing.Point(97, 16);
            this.ConnectedLight.Name = "ConnectedLight";
            this.ConnectedLight.Size = new System.Drawing.Size(23, 23);
            this.ConnectedLight.TabIndex = 4;
            // 
            // RelativeMove
            // 
            this.RelativeMove.Controls.Add(this.RelativeMoveTarget);
            this.RelativeMove.Controls.Add(this.InBTN);
            this.RelativeMove.Controls.Add(this.OutBTN);
            this.RelativeMove.Location = new System.Drawing.Point(3, 109);
            this.RelativeMove.Name = "RelativeMove";
            this.RelativeMove.Size = new System.Drawing.Size(134, 150);
            this.RelativeMove.TabIndex = 1;
            this.RelativeMove.TabStop = false;
            this.RelativeMove.Text = "Relative Move";
            // 
            // RelativeMoveTarget
            // 
            this.RelativeMoveTarget.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RelativeMoveTarget.Location = new System.Drawing.Point(35, 68);
            this.RelativeMoveTarget.Mask = "000000";
            this.RelativeMoveTarget.Name = "RelativeMoveTarget";
            this.RelativeMoveTarget.PromptChar = ' ';
            this.RelativeMoveTarget.Size = new System.Drawing.Size(50, 21);
            this.RelativeMoveTarget.TabIndex = 2;
            this.RelativeMoveTarget.Text = "000000";
            // 
            // InBTN
            // 
            this.InBTN.Location = new System.Drawing.Point(16, 109);
            this.InBTN.Name = "InBTN";
            this.InBTN.Size = new System.Drawing.Size(90, 35);
            this.InBTN.TabIndex = 1;
            this.InBTN.Text = "In";
            this.InBTN.UseVisualStyleBackColor = true;
            this.InBTN.Click += new System.EventHandler(this.InBTN_Click);
            // 
            // OutBTN
            // 
            this.OutBTN.Location = new System.Drawing.Point(16, 19);
            this.OutBTN.Name = "OutBTN";
            this.OutBTN.Size = new System.Drawing.Size(90, 35);
            this.OutBTN.TabIndex = 0;
            this.OutBTN.Text = "Out";
            this.OutBTN.UseVisualStyleBackColor = true;
            this.OutBTN.Click += new System.EventHandler(this.OutBTN_Click);
            // 
            // AbsoluteMove
            // 
            this.AbsoluteMove.Controls.Add(this.ABSTargetFocuser);
            this.AbsoluteMove.Controls.Add(this.MoveBTN);
            this.AbsoluteMove.Location = new System.Drawing.Point(146, 109);
            this.AbsoluteMove.Name = "AbsoluteMove";
            this.AbsoluteMove.Size = new System.Drawing.Size(134, 103);
            this.AbsoluteMove.TabIndex = 2;
            this.AbsoluteMove.TabStop = false;
            this.AbsoluteMove.Text = "Absolute Move";
            // 
            // ABSTargetFocuser
            // 
            this.ABSTargetFocuser.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ABSTargetFocuser.Location = new System.Drawing.Point(42, 27);
            this.ABSTargetFocuser.Mask = "000000";
            this.ABSTargetFocuser.Name = "ABSTargetFocuser";
            this.ABSTargetFocuser.PromptChar = ' ';
            this.ABSTargetFocuser.Size = new System.Drawing.Size(48, 21);
            this.ABSTargetFocuser.TabIndex = 3;
            this.ABSTargetFocuser.Text = "000000";
            // 
            // MoveBTN
            // 
            this.MoveBTN.Location = new System.Drawing.Point(23, 62);
            this.MoveBTN.Name = "MoveBTN";
            this.MoveBTN.Size = new System.Drawing.Size(90, 35);
            this.MoveBTN.TabIndex = 1;
            this.MoveBTN.Text = "Move";
            this.MoveBTN.UseVisualStyleBackColor = true;
            this.MoveBTN.Click += new System.EventHandler(this.MoveBTN_Click);
            // 
            // CloseBTN
            // 
            this.CloseBTN.Location = new System.Drawing.Point(169, 218);
            this.CloseBTN.Name = "CloseBTN";
            this.CloseBTN.Size = new System.Drawing.Size(90, 35);
            this.CloseBTN.TabIndex = 3;
            this.CloseBTN.Text = "Close";
            this.CloseBTN.UseVisualStyleBackColor = true;
            this.CloseBTN.Click += new System.EventHandler(this.CloseBTN_Click);
            // 
            // FocuserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.CloseBTN);
            this.Controls.Add(this.AbsoluteMove);
            this.Controls.Add(this.RelativeMove);
            this.Controls.Add(this.FocuserStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FocuserControl";
            this.Text = "Focuser Control";
            this.FocuserStatus.ResumeLayout(false);
            this.FocuserStatus.PerformLayout();
            this.RelativeMove.ResumeLayout(false);
            this.RelativeMove.PerformLayout();
            this.AbsoluteMove.ResumeLayout(false);
            this.AbsoluteMove.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
