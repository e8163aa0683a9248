namespace RCallConfig
{
    partial class ArchiveProps
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox chkArchive;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtArchDir;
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
            this.chkArchive = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtArchDir = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkArchive
            // 
            this.chkArchive.AutoSize = true;
            this.chkArchive.Location = new System.Drawing.Point(20, 20);
            this.chkArchive.Name = "chkArchive";
            this.chkArchive.Size = new System.Drawing.Size(300, 17);
            this.chkArchive.TabIndex = 0;
            this.chkArchive.Text = "Archive recalled e-mails";
            this.chkArchive.CheckedChanged += new System.EventHandler(this.simple_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(300, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Archive folder:";
            // 
            // txtArchDir
            // 
            this.txtArchDir.Location = new System.Drawing.Point(20, 70);
            this.txtArchDir.Name = "txtArchDir";
            this.txtArchDir.Size = new System.Drawing.Size(280, 20);
            this.txtArchDir.TabIndex = 2;
            this.txtArchDir.TextChanged += new System.EventHandler(this.simple_Changed);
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
            // ArchiveProps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtArchDir);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkArchive);
            this.Name = "ArchiveProps";
            this.Size = new System.Drawing.Size(400, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
