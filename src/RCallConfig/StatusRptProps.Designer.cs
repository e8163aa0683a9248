namespace RCallConfig
{
    partial class StatusRptProps
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox chkEmailAdmin;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtAdminAddr;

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
            this.chkEmailAdmin = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtAdminAddr = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // chkEmailAdmin
            // 
            this.chkEmailAdmin.AutoSize = true;
            this.chkEmailAdmin.Location = new System.Drawing.Point(20, 20);
            this.chkEmailAdmin.Name = "chkEmailAdmin";
            this.chkEmailAdmin.Size = new System.Drawing.Size(300, 17);
            this.chkEmailAdmin.TabIndex = 0;
            this.chkEmailAdmin.Text = "Send status reports to the administrator";
            this.chkEmailAdmin.CheckedChanged += new System.EventHandler(this.simple_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(300, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Administrator e-mail address:";
            // 
            // txtAdminAddr
            // 
            this.txtAdminAddr.Location = new System.Drawing.Point(20, 70);
            this.txtAdminAddr.Name = "txtAdminAddr";
            this.txtAdminAddr.Size = new System.Drawing.Size(280, 20);
            this.txtAdminAddr.TabIndex = 2;
            this.txtAdminAddr.TextChanged += new System.EventHandler(this.simple_Changed);
            // 
            // StatusRptProps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtAdminAddr);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkEmailAdmin);
            this.Name = "StatusRptProps";
            this.Size = new System.Drawing.Size(400, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
