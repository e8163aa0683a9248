namespace RCallConfig
{
    partial class UserEnablement
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RadioButton radioAllUsers;
        private System.Windows.Forms.RadioButton radioTheseUsers;
        private System.Windows.Forms.ListView listUsers;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.ColumnHeader columnHeader1;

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
            this.radioAllUsers = new System.Windows.Forms.RadioButton();
            this.radioTheseUsers = new System.Windows.Forms.RadioButton();
            this.listUsers = new System.Windows.Forms.ListView();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // radioAllUsers
            // 
            this.radioAllUsers.AutoSize = true;
            this.radioAllUsers.Location = new System.Drawing.Point(20, 20);
            this.radioAllUsers.Name = "radioAllUsers";
            this.radioAllUsers.Size = new System.Drawing.Size(300, 17);
            this.radioAllUsers.TabIndex = 0;
            this.radioAllUsers.Text = "Process e-mails of all users";
            this.radioAllUsers.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // radioTheseUsers
            // 
            this.radioTheseUsers.AutoSize = true;
            this.radioTheseUsers.Location = new System.Drawing.Point(20, 43);
            this.radioTheseUsers.Name = "radioTheseUsers";
            this.radioTheseUsers.Size = new System.Drawing.Size(300, 17);
            this.radioTheseUsers.TabIndex = 1;
            this.radioTheseUsers.Text = "Process e-mails of these users only:";
            this.radioTheseUsers.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // listUsers
            // 
            this.listUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listUsers.FullRowSelect = true;
            this.listUsers.HideSelection = false;
            this.listUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listUsers.View = System.Windows.Forms.View.Details;
            this.listUsers.Location = new System.Drawing.Point(20, 66);
            this.listUsers.Name = "listUsers";
            this.listUsers.Size = new System.Drawing.Size(280, 200);
            this.listUsers.TabIndex = 2;
            this.listUsers.SelectedIndexChanged += new System.EventHandler(this.listUsers_SelectedIndexChanged);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(306, 66);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "&Add...";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(306, 95);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 4;
            this.btnRemove.Text = "&Remove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Address";
            this.columnHeader1.Width = 250;
            // 
            // UserEnablement
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.listUsers);
            this.Controls.Add(this.radioTheseUsers);
            this.Controls.Add(this.radioAllUsers);
            this.Name = "UserEnablement";
            this.Size = new System.Drawing.Size(400, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
