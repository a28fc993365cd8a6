using System;
using System.Windows.Forms;

namespace VxServer
{
    /// <summary>
    /// Asks whether to restart the driver service Ynsernet now. Yes restarts it and sets
    /// Global.uiRestartDriver to 1 so the opener reports the driver's state; No leaves it 0.
    /// </summary>
    public class frmRestartDriver : Form
    {
        public frmRestartDriver()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Global.uiIsfrmOptionUsed is 1 when Options opened this dialog after a driver value
        /// changed. It is read once and set back to 0. Global.uiRestartDriver stays 0 unless Yes
        /// is pressed, also when the dialog is closed from its title bar.
        /// </summary>
        private void frmRestartDriver_Load(object sender, EventArgs e)
        {
            Global.uiRestartDriver = 0;
            if (Global.uiIsfrmOptionUsed == 1)
            {
                this.lblMessage.Text = "The driver settings were changed. Restart VxComm Driver now?";
            }
            Global.uiIsfrmOptionUsed = 0;
        }

        /// <summary>
        /// Stops the driver, waits at most five seconds while it is StopPending, and starts it
        /// again only once it is Stopped.
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            RestartDrvClass.StopService("Ynsernet");
            for (int i = 0; i < 50 && RestartDrvClass.GetServiceStatus("Ynsernet") == ServiceState.StopPending; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (RestartDrvClass.GetServiceStatus("Ynsernet") == ServiceState.Stopped)
            {
                RestartDrvClass.StartService("Ynsernet");
            }
            Global.uiRestartDriver = 1;
            this.Close();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 20);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(340, 40);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Restart VxComm Driver now?";
            // 
            // btnYes
            // 
            this.btnYes.Location = new System.Drawing.Point(196, 70);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(69, 24);
            this.btnYes.TabIndex = 1;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            this.btnNo.Location = new System.Drawing.Point(283, 70);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(69, 24);
            this.btnNo.TabIndex = 2;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // frmRestartDriver
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(364, 106);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lblMessage);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmRestartDriver";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Restart Driver";
            this.Load += new System.EventHandler(this.frmRestartDriver_Load);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
    }
}
