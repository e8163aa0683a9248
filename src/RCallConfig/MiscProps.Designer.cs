namespace RCallConfig
{
    partial class MiscProps
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox chkDiagLog;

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
            this.chkDiagLog = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chkDiagLog
            // 
            this.chkDiagLog.AutoSize = true;
            this.chkDiagLog.Location = new System.Drawing.Point(20, 20);
            this.chkDiagLog.Name = "chkDiagLog";
            this.chkDiagLog.Size = new System.Drawing.Size(300, 17);
            this.chkDiagLog.TabIndex = 0;
            this.chkDiagLog.Text = "Diagnostic logging of the recall agent";
            this.chkDiagLog.CheckedChanged += new System.EventHandler(this.simple_Changed);
            // 
            // MiscProps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkDiagLog);
            this.Name = "MiscProps";
            this.Size = new System.Drawing.Size(400, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
