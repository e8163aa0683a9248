namespace RCallConfig
{
    partial class LogProps
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox chkLog;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtLogDir;
        private System.Windows.Forms.Button btnBrowse;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chkLog = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtLogDir = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkLog
            // 
            this.chkLog.AutoSize = true;
            this.chkLog.Location = new System.Drawing.Point(20, 20);
            this.chkLog.Name = "chkLog";
            this.chkLog.Size = new System.Drawing.Size(300, 17);
            this.chkLog.TabIndex = 0;
            this.chkLog.Text = "Write recalls to the recall log";
            this.chkLog.CheckedChanged += new System.EventHandler(this.simple_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(300, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Log folder:";
            // 
            // txtLogDir
            // 
            this.txtLogDir.Location = new System.Drawing.Point(20, 70);
            this.txtLogDir.Name = "txtLogDir";
            this.txtLogDir.Size = new System.Drawing.Size(280, 20);
            this.txtLogDir.TabIndex = 2;
            this.txtLogDir.TextChanged += new System.EventHandler(this.simple_Changed);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(306, 68);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "&Browse...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // LogProps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtLogDir);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkLog);
            this.Name = "LogProps";
            this.Size = new System.Drawing.Size(400, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
