/*
 * Shows an options dialog that loads settings from HKEY_LOCAL_MACHINE into its controls and, on
 * OK, writes them back: the VxServer autostart entry under the Run key, the AutoReduceToSystemTray
 * flag, and the Ynsernet service's DelayMSAfterWrite and EnbDetectRecWhenDelay DWords. The Load
 * handler fills the controls and keeps the two service values in the lRecord fields. btnOK_Click
 * rebuilds the current values into lDelayMSAfterWrite and lEnbDetectRecWhenDelay and compares them
 * with those loaded values. Only when a service value changed does it set Global.uiIsfrmOptionUsed
 * and open frmRestartDriver, then report the Ynsernet service status if Global.uiRestartDriver is
 * 1. Registry errors are caught without a message, so a failed read leaves a control at its
 * default and a failed write is silently lost.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace VxServer
{
    public class frmOptions : Form
    {
        public frmOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the controls from the registry, one setting per try block, so a failure in one
        /// block doesn't stop the others from loading.
        /// </summary>
        private void frmOptions_Load(object sender, EventArgs e)
        {
            string smartTransmit = "1";
            string reduceToTray = "0";
            try
            {
                RegistryKey runKey = Registry.LocalMachine.OpenSubKey(
                    "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Run");
                // A missing key or a missing value makes this line throw, and the catch below
                // unchecks the box.
                string autoRunValue = runKey.GetValue("VxServer").ToString();
                if (autoRunValue != null)
                {
                    this.ckbAutoRun.Checked = true;
                }
                runKey.Close();
            }
            catch
            {
                this.ckbAutoRun.Checked = false;
            }

            try
            {
                // If the key is missing, Registry.GetValue returns null, Convert.ToString turns
                // that into "", and the value becomes "0". trayKey is then null, so Close throws,
                // but reduceToTray already holds "0".
                RegistryKey trayKey = Registry.LocalMachine.OpenSubKey("Software\\LANNOTRA\\VxServer", true);
                reduceToTray = Convert.ToString(
                    Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\LANNOTRA\\VxServer", "AutoReduceToSystemTray", "")
                    );
                if (reduceToTray == "")
                {
                    reduceToTray = "0";
                }
                trayKey.Close();
            }
            catch
            {
            }

            // Any stored value other than "0" checks the box; a DWord 1 reads back as "1".
            if (reduceToTray == "0")
            {
                this.ckbReduceToSystemTray.Checked = false;
            }
            else
            {
                this.ckbReduceToSystemTray.Checked = true;
            }

            try
            {
                RegistryKey delayKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Ynsernet", true);
                // Assigning Text fires txtNRT_TextChanged, which sets ckbSTM.Enabled before the
                // block at the end of this method sets it again.
                this.txtNRT.Text = Convert.ToString(
                    Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Ynsernet", "DelayMSAfterWrite", ""));
                if (this.txtNRT.Text == "")
                {
                    this.txtNRT.Text = "0";
                }
                delayKey.Close();
                // Keeps the loaded delay for btnOK_Click's comparison. If anything above throws
                // first, such as Close on a missing key, this stays at its initial 0.
                this.lRecordDelayMSAfterWrite = Convert.ToInt64(this.txtNRT.Text, 10);
            }
            catch
            {
            }

            try
            {
                RegistryKey smartKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Ynsernet", true);
                smartTransmit = Convert.ToString(
                    Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Ynsernet", "EnbDetectRecWhenDelay", ""));
                if (smartTransmit == "")
                {
                    smartTransmit = "1";
                }
                smartKey.Close();
                // When the key exists but the value doesn't, the default "1" is recorded, so smart
                // transmit counts as on.
                this.lRecordEnbDetectRecWhenDelay = Convert.ToInt64(smartTransmit);
            }
            catch
            {
            }

            // With a zero delay the box is disabled and keeps the checked state set in
            // InitializeComponent.
            if (this.txtNRT.Text == "0")
            {
                this.ckbSTM.Enabled = false;
            }
            else
            {
                this.ckbSTM.Enabled = true;
                if (smartTransmit == "0")
                {
                    this.ckbSTM.Checked = false;
                }
                else
                {
                    this.ckbSTM.Checked = true;
                }
            }

        }

        /// <summary>
        /// Validates the delay first, then writes each setting in its own try block, then decides
        /// whether the driver needs restarting.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            long lEnbAutoreducedToSysTray = 0;
            // A delay that doesn't parse turns the box red and returns before any registry write,
            // so nothing is saved.
            try
            {
                this.lDelayMSAfterWrite = Convert.ToInt64(this.txtNRT.Text, 10);
            }
            catch
            {
                this.txtNRT.BackColor = Color.Red;
                MessageBox.Show("The format of Network response time is error.", "Warning!!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (this.ckbAutoRun.Checked)
            {
                try
                {
                    RegistryKey runKey = Registry.LocalMachine.CreateSubKey(
                        "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Run");
                    // The path is the executable's own, so autostart works wherever the program
                    // was launched from.
                    runKey.SetValue("VxServer", Application.ExecutablePath);
                    runKey.Close();
                }
                catch
                {
                }
            }
            else
            {
                // If the VxServer value doesn't exist, DeleteValue throws and the catch ignores
                // it.
                try
                {
                    RegistryKey runKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Run", true);
                    runKey.DeleteValue("VxServer");
                    runKey.Close();
                }
                catch
                {
                }
            }

            try
            {
                if (this.ckbReduceToSystemTray.Checked)
                {
                    lEnbAutoreducedToSysTray = 1;
                }
                else
                {
                    lEnbAutoreducedToSysTray = 0;
                }
                // Written as DWord 1 or 0, which the Load handler reads back as "1" or "0".
                Registry.SetValue(
                    "HKEY_LOCAL_MACHINE\\Software\\LANNOTRA\\VxServer", "AutoReduceToSystemTray", lEnbAutoreducedToSysTray,
                    RegistryValueKind.DWord);
            }
            catch
            {
            }

            try
            {
                this.lDelayMSAfterWrite = Convert.ToInt64(this.txtNRT.Text, 10);
                Registry.SetValue(
                "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Ynsernet", "DelayMSAfterWrite",
                this.lDelayMSAfterWrite, RegistryValueKind.DWord);
            }
            catch
            {
                // If parsing or the write fails here, 0 is written so the driver still gets a valid
                // DWord. If that write fails too, it is ignored like the other settings' failures.
                this.lDelayMSAfterWrite = 0;
                try
                {
                    Registry.SetValue(
                        "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Ynsernet",
                        "DelayMSAfterWrite", this.lDelayMSAfterWrite,
                        RegistryValueKind.DWord);
                }
                catch
                {
                }
            }

            try
            {
                // Smart transmit is forced to 0 whenever the delay is 0, whatever ckbSTM shows.
                // Example: delay 0 with the box checked still writes 0.
                if (this.lDelayMSAfterWrite == 0)
                {
                    this.lEnbDetectRecWhenDelay = 0;
                }
                else
                {
                    if (this.ckbSTM.Checked)
                    {
                        this.lEnbDetectRecWhenDelay = 1;
                    }
                    else
                    {
                        this.lEnbDetectRecWhenDelay = 0;
                    }
                }
                Registry.SetValue(
                    "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Ynsernet", "EnbDetectRecWhenDelay",
                    this.lEnbDetectRecWhenDelay, RegistryValueKind.DWord);
            }
            catch
            {
            }

            // Only the two service values are compared with what Load read. Example: loaded delay
            // 0, now 50, so the restart dialog opens. Changing autorun or tray alone closes the
            // form directly.
            if ((this.lRecordDelayMSAfterWrite != this.lDelayMSAfterWrite) ||
                (this.lRecordEnbDetectRecWhenDelay != this.lEnbDetectRecWhenDelay))
            {
                Global.uiIsfrmOptionUsed = 1;
                this.frmRestartDriver = new frmRestartDriver();
                this.frmRestartDriver.Owner = this;
                this.frmRestartDriver.ShowDialog();
                this.frmRestartDriver.Dispose();
                // Global.uiRestartDriver is read after the dialog closes; when it isn't 1, the
                // Options form stays open.
                if (Global.uiRestartDriver == 1)
                {
                    // Each branch calls GetServiceStatus again, so every comparison uses a fresh
                    // query of the service.
                    if (RestartDrvClass.GetServiceStatus("Ynsernet").ToString() == "Stopped")
                    {
                        MessageBox.Show("VxComm Driver is not running.", "Restart Driver", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else if (RestartDrvClass.GetServiceStatus("Ynsernet").ToString() == "Running")
                    {
                        MessageBox.Show("VxComm Driver is running.", "Restart Driver", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else if (RestartDrvClass.GetServiceStatus("Ynsernet").ToString() == "StopPending")
                    {
                        MessageBox.Show("Can't stop VxComm driver. Please close all virtual COM ports first.");
                    }
                    else
                    {
                        MessageBox.Show("VxComm Driver Status: " + RestartDrvClass.GetServiceStatus("Ynsernet").ToString(), "Restart Driver", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);    
                    }
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Keeps ckbSTM usable only for a nonzero delay, matching what btnOK_Click will store.
        /// </summary>
        private void txtNRT_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Text that doesn't convert, such as an empty box, takes the catch and disables
                // the box. Only Enabled changes here, never Checked.
                if (Convert.ToInt32(this.txtNRT.Text) == 0)
                {
                    this.ckbSTM.Enabled = false;
                }
                else
                {
                    this.ckbSTM.Enabled = true;
                }
            }
            catch
            {
                this.ckbSTM.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. txtNRT's mask "00000" limits the delay to five digits, 0 to 99999.
        /// ckbNRT has AutoCheck off, so clicking it doesn't change its state. ckbSTM starts checked
        /// and disabled until Load or txtNRT_TextChanged enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this.ckbAutoRun = new System.Windows.Forms.CheckBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpGeneral = new System.Windows.Forms.TabPage();
            this.ckbReduceToSystemTray = new System.Windows.Forms.CheckBox();
            this.ckbSTM = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtNRT = new System.Windows.Forms.MaskedTextBox();
            this.ckbNRT = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tpGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // ckbAutoRun
            // 
            this.ckbAutoRun.AutoSize = true;
            this.ckbAutoRun.Location = new System.Drawing.Point(37, 25);
            this.ckbAutoRun.Name = "ckbAutoRun";
            this.ckbAutoRun.Size = new System.Drawing.Size(243, 19);
            this.ckbAutoRun.TabIndex = 0;
            this.ckbAutoRun.Text = "Run this program when Windows starts";
            this.ckbAutoRun.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpGeneral);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(445, 295);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.TabStop = false;
            // 
            // tpGeneral
            // 
            this.tpGeneral.Controls.Add(this.ckbReduceToSystemTray);
            this.tpGeneral.Controls.Add(this.ckbSTM);
            this.tpGeneral.Controls.Add(this.label1);
            this.tpGeneral.Controls.Add(this.txtNRT);
            this.tpGeneral.Controls.Add(this.ckbNRT);
            this.tpGeneral.Controls.Add(this.ckbAutoRun);
            this.tpGeneral.Location = new System.Drawing.Point(4, 24);
            this.tpGeneral.Name = "tpGeneral";
            this.tpGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tpGeneral.Size = new System.Drawing.Size(437, 267);
            this.tpGeneral.TabIndex = 0;
            this.tpGeneral.Text = "General";
            this.tpGeneral.UseVisualStyleBackColor = true;
            // 
            // ckbReduceToSystemTray
            // 
            this.ckbReduceToSystemTray.AutoSize = true;
            this.ckbReduceToSystemTray.Location = new System.Drawing.Point(36, 53);
            this.ckbReduceToSystemTray.Name = "ckbReduceToSystemTray";
            this.ckbReduceToSystemTray.Size = new System.Drawing.Size(371, 19);
            this.ckbReduceToSystemTray.TabIndex = 1;
            this.ckbReduceToSystemTray.Text = "Automatically reduced to the system tray when run this program";
            this.ckbReduceToSystemTray.UseVisualStyleBackColor = true;
            // 
            // ckbSTM
            // 
            this.ckbSTM.AutoSize = true;
            this.ckbSTM.Checked = true;
            this.ckbSTM.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbSTM.Enabled = false;
            this.ckbSTM.Location = new System.Drawing.Point(56, 108);
            this.ckbSTM.Name = "ckbSTM";
            this.ckbSTM.Size = new System.Drawing.Size(142, 19);
            this.ckbSTM.TabIndex = 5;
            this.ckbSTM.Text = "Smart transmit mode";
            this.ckbSTM.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(248, 82);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 15);
            this.label1.TabIndex = 4;
            this.label1.Text = "milliseconds (Default: 0 ms)";
            // 
            // txtNRT
            // 
            this.txtNRT.BackColor = System.Drawing.SystemColors.Info;
            this.txtNRT.Location = new System.Drawing.Point(197, 79);
            this.txtNRT.Mask = "00000";
            this.txtNRT.Name = "txtNRT";
            this.txtNRT.Size = new System.Drawing.Size(45, 21);
            this.txtNRT.TabIndex = 3;
            this.txtNRT.TextChanged += new System.EventHandler(this.txtNRT_TextChanged);
            // 
            // ckbNRT
            // 
            this.ckbNRT.AutoCheck = false;
            this.ckbNRT.AutoSize = true;
            this.ckbNRT.Checked = true;
            this.ckbNRT.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            this.ckbNRT.Location = new System.Drawing.Point(37, 81);
            this.ckbNRT.Name = "ckbNRT";
            this.ckbNRT.Size = new System.Drawing.Size(157, 19);
            this.ckbNRT.TabIndex = 2;
            this.ckbNRT.Text = "Network response time:";
            this.ckbNRT.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(296, 313);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(69, 24);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(383, 313);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(69, 24);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(469, 343);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tabControl1);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Options";
            this.Load += new System.EventHandler(this.frmOptions_Load);
            this.tabControl1.ResumeLayout(false);
            this.tpGeneral.ResumeLayout(false);
            this.tpGeneral.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Values built in btnOK_Click from the controls, then written as DWords.
        /// </summary>
        private long lDelayMSAfterWrite = 0;
        private long lEnbDetectRecWhenDelay = 0;

        /// <summary>
        /// Service values as read in the Load handler; btnOK_Click compares against them to decide
        /// on a driver restart.
        /// </summary>
        private long lRecordDelayMSAfterWrite = 0;
        private long lRecordEnbDetectRecWhenDelay = 0;

        /// <summary>
        /// Created, shown modally and disposed within one btnOK_Click call.
        /// </summary>
        private frmRestartDriver frmRestartDriver;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox ckbAutoRun;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpGeneral;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox ckbNRT;
        /// <summary>
        /// Holds the delay in milliseconds as text, parsed base 10 wherever it is read.
        /// </summary>
        private System.Windows.Forms.MaskedTextBox txtNRT;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox ckbSTM;
        private System.Windows.Forms.CheckBox ckbReduceToSystemTray;
    }
}
