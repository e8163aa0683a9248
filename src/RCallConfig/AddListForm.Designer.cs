namespace RCallConfig
{
    partial class AddListForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox textEntries;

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
            this.labelDescription = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.textEntries = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(12, 9);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(268, 53);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "Description";
            // 
            // btnOk
            // 
            this.btnOk.Enabled = false;
            this.btnOk.Location = new System.Drawing.Point(124, 288);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(205, 288);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // textEntries
            // 
            this.textEntries.AcceptsReturn = true;
            this.textEntries.Location = new System.Drawing.Point(12, 65);
            this.textEntries.Multiline = true;
            this.textEntries.Name = "textEntries";
            this.textEntries.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textEntries.Size = new System.Drawing.Size(268, 217);
            this.textEntries.TabIndex = 1;
            this.textEntries.TextChanged += new System.EventHandler(this.textEntries_TextChanged);
            // 
            // AddListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(292, 326);
            this.Controls.Add(this.textEntries);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.labelDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(300, 350);
            this.Name = "AddListForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AddListForm";
            this.SizeChanged += new System.EventHandler(this.AddListForm_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
