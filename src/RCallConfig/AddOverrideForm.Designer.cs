namespace RCallConfig
{
    partial class AddOverrideForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
		   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddOverrideForm));
		   this.label1 = new System.Windows.Forms.Label();
		   this.checkOverDelay = new System.Windows.Forms.CheckBox();
		   this.txtDelayTime = new System.Windows.Forms.TextBox();
		   this.checkOverFallback = new System.Windows.Forms.CheckBox();
		   this.panelFallback = new System.Windows.Forms.Panel();
		   this.radioDeliverRecall = new System.Windows.Forms.RadioButton();
		   this.radioDelRecall = new System.Windows.Forms.RadioButton();
		   this.label2 = new System.Windows.Forms.Label();
		   this.panel1 = new System.Windows.Forms.Panel();
		   this.radioOverAllRecip = new System.Windows.Forms.RadioButton();
		   this.radioOverSender = new System.Windows.Forms.RadioButton();
		   this.radioOverRecip = new System.Windows.Forms.RadioButton();
		   this.panelUsers = new System.Windows.Forms.Panel();
		   this.listUsers = new System.Windows.Forms.ListView();
		   this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
		   this.toolStripUsers = new System.Windows.Forms.ToolStrip();
		   this.toolBtnAdd = new System.Windows.Forms.ToolStripButton();
		   this.toolBtnRemove = new System.Windows.Forms.ToolStripButton();
		   this.toolBtnEdit = new System.Windows.Forms.ToolStripButton();
		   this.btnSave = new System.Windows.Forms.Button();
		   this.btnCancel = new System.Windows.Forms.Button();
		   this.label3 = new System.Windows.Forms.Label();
		   this.textName = new System.Windows.Forms.TextBox();
		   this.panelFallback.SuspendLayout();
		   this.panel1.SuspendLayout();
		   this.panelUsers.SuspendLayout();
		   this.toolStripUsers.SuspendLayout();
		   this.SuspendLayout();
		   // 
		   // label1
		   // 
		   this.label1.AutoSize = true;
		   this.label1.Location = new System.Drawing.Point(12, 9);
		   this.label1.Name = "label1";
		   this.label1.Size = new System.Drawing.Size(406, 13);
		   this.label1.TabIndex = 0;
		   this.label1.Text = "Override queue retention time and fallback settings, for specific senders or recip" +
    "ients ";
		   // 
		   // checkOverDelay
		   // 
		   this.checkOverDelay.AutoSize = true;
		   this.checkOverDelay.Location = new System.Drawing.Point(15, 84);
		   this.checkOverDelay.Name = "checkOverDelay";
		   this.checkOverDelay.Size = new System.Drawing.Size(195, 17);
		   this.checkOverDelay.TabIndex = 3;
		   this.checkOverDelay.Text = "Retain emails &queued for (seconds):";
		   this.checkOverDelay.UseVisualStyleBackColor = true;
		   this.checkOverDelay.CheckedChanged += new System.EventHandler(this.checkOverDelay_CheckedChanged);
		   // 
		   // txtDelayTime
		   // 
		   this.txtDelayTime.Location = new System.Drawing.Point(34, 107);
		   this.txtDelayTime.MaxLength = 3;
		   this.txtDelayTime.Name = "txtDelayTime";
		   this.txtDelayTime.Size = new System.Drawing.Size(245, 20);
		   this.txtDelayTime.TabIndex = 4;
		   this.txtDelayTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDelayTime_KeyPress);
		   this.txtDelayTime.Validating += new System.ComponentModel.CancelEventHandler(this.txtDelayTime_Validating);
		   // 
		   // checkOverFallback
		   // 
		   this.checkOverFallback.AutoSize = true;
		   this.checkOverFallback.Location = new System.Drawing.Point(15, 136);
		   this.checkOverFallback.Name = "checkOverFallback";
		   this.checkOverFallback.Size = new System.Drawing.Size(142, 17);
		   this.checkOverFallback.TabIndex = 5;
		   this.checkOverFallback.Text = "If &unable to Recall email:";
		   this.checkOverFallback.UseVisualStyleBackColor = true;
		   this.checkOverFallback.CheckedChanged += new System.EventHandler(this.checkOverFallback_CheckedChanged);
		   // 
		   // panelFallback
		   // 
		   this.panelFallback.Controls.Add(this.radioDeliverRecall);
		   this.panelFallback.Controls.Add(this.radioDelRecall);
		   this.panelFallback.Location = new System.Drawing.Point(34, 159);
		   this.panelFallback.Name = "panelFallback";
		   this.panelFallback.Size = new System.Drawing.Size(371, 39);
		   this.panelFallback.TabIndex = 6;
		   // 
		   // radioDeliverRecall
		   // 
		   this.radioDeliverRecall.AutoSize = true;
		   this.radioDeliverRecall.Location = new System.Drawing.Point(0, 22);
		   this.radioDeliverRecall.Name = "radioDeliverRecall";
		   this.radioDeliverRecall.Size = new System.Drawing.Size(239, 17);
		   this.radioDeliverRecall.TabIndex = 2;
		   this.radioDeliverRecall.TabStop = true;
		   this.radioDeliverRecall.Text = "Deliver Recall /&Fallback to traditional recaling";
		   this.radioDeliverRecall.UseVisualStyleBackColor = true;
		   this.radioDeliverRecall.CheckedChanged += new System.EventHandler(this.simple_CheckedChanged);
		   // 
		   // radioDelRecall
		   // 
		   this.radioDelRecall.AutoSize = true;
		   this.radioDelRecall.Location = new System.Drawing.Point(0, 0);
		   this.radioDelRecall.Name = "radioDelRecall";
		   this.radioDelRecall.Size = new System.Drawing.Size(132, 17);
		   this.radioDelRecall.TabIndex = 1;
		   this.radioDelRecall.TabStop = true;
		   this.radioDelRecall.Text = "&Delete Recall Request";
		   this.radioDelRecall.UseVisualStyleBackColor = true;
		   this.radioDelRecall.CheckedChanged += new System.EventHandler(this.simple_CheckedChanged);
		   // 
		   // label2
		   // 
		   this.label2.AutoSize = true;
		   this.label2.Location = new System.Drawing.Point(12, 211);
		   this.label2.Name = "label2";
		   this.label2.Size = new System.Drawing.Size(133, 13);
		   this.label2.TabIndex = 7;
		   this.label2.Text = "Apply these settings when:";
		   // 
		   // panel1
		   // 
		   this.panel1.Controls.Add(this.radioOverAllRecip);
		   this.panel1.Controls.Add(this.radioOverSender);
		   this.panel1.Controls.Add(this.radioOverRecip);
		   this.panel1.Location = new System.Drawing.Point(34, 227);
		   this.panel1.Name = "panel1";
		   this.panel1.Size = new System.Drawing.Size(371, 63);
		   this.panel1.TabIndex = 8;
		   // 
		   // radioOverAllRecip
		   // 
		   this.radioOverAllRecip.AutoSize = true;
		   this.radioOverAllRecip.Location = new System.Drawing.Point(0, 22);
		   this.radioOverAllRecip.Name = "radioOverAllRecip";
		   this.radioOverAllRecip.Size = new System.Drawing.Size(121, 17);
		   this.radioOverAllRecip.TabIndex = 1;
		   this.radioOverAllRecip.TabStop = true;
		   this.radioOverAllRecip.Text = "All Recipients match";
		   this.radioOverAllRecip.UseVisualStyleBackColor = true;
		   this.radioOverAllRecip.CheckedChanged += new System.EventHandler(this.simple_CheckedChanged);
		   // 
		   // radioOverSender
		   // 
		   this.radioOverSender.AutoSize = true;
		   this.radioOverSender.Location = new System.Drawing.Point(0, 0);
		   this.radioOverSender.Name = "radioOverSender";
		   this.radioOverSender.Size = new System.Drawing.Size(102, 17);
		   this.radioOverSender.TabIndex = 0;
		   this.radioOverSender.TabStop = true;
		   this.radioOverSender.Text = "&Sender matches";
		   this.radioOverSender.UseVisualStyleBackColor = true;
		   this.radioOverSender.CheckedChanged += new System.EventHandler(this.simple_CheckedChanged);
		   // 
		   // radioOverRecip
		   // 
		   this.radioOverRecip.AutoSize = true;
		   this.radioOverRecip.Location = new System.Drawing.Point(0, 44);
		   this.radioOverRecip.Name = "radioOverRecip";
		   this.radioOverRecip.Size = new System.Drawing.Size(172, 17);
		   this.radioOverRecip.TabIndex = 2;
		   this.radioOverRecip.TabStop = true;
		   this.radioOverRecip.Text = "At least one &Recipient matches";
		   this.radioOverRecip.UseVisualStyleBackColor = true;
		   this.radioOverRecip.CheckedChanged += new System.EventHandler(this.simple_CheckedChanged);
		   // 
		   // panelUsers
		   // 
		   this.panelUsers.Controls.Add(this.listUsers);
		   this.panelUsers.Controls.Add(this.toolStripUsers);
		   this.panelUsers.Location = new System.Drawing.Point(15, 293);
		   this.panelUsers.Name = "panelUsers";
		   this.panelUsers.Size = new System.Drawing.Size(415, 142);
		   this.panelUsers.TabIndex = 9;
		   // 
		   // listUsers
		   // 
		   this.listUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
		   this.listUsers.Dock = System.Windows.Forms.DockStyle.Fill;
		   this.listUsers.FullRowSelect = true;
		   this.listUsers.HideSelection = false;
		   this.listUsers.LabelEdit = true;
		   this.listUsers.Location = new System.Drawing.Point(0, 31);
		   this.listUsers.Name = "listUsers";
		   this.listUsers.Size = new System.Drawing.Size(415, 111);
		   this.listUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
		   this.listUsers.TabIndex = 1;
		   this.listUsers.UseCompatibleStateImageBehavior = false;
		   this.listUsers.View = System.Windows.Forms.View.Details;
		   this.listUsers.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listUsers_AfterLabelEdit);
		   this.listUsers.SelectedIndexChanged += new System.EventHandler(this.listUsers_SelectedIndexChanged);
		   this.listUsers.DoubleClick += new System.EventHandler(this.listUsers_DoubleClick);
		   this.listUsers.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listUsers_ColumnClick);
		   this.listUsers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listUsers_KeyUp);
		   // 
		   // columnHeader1
		   // 
		   this.columnHeader1.Text = "Email address/Domain";
		   this.columnHeader1.Width = 333;
		   // 
		   // toolStripUsers
		   // 
		   this.toolStripUsers.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
		   this.toolStripUsers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBtnAdd,
            this.toolBtnRemove,
            this.toolBtnEdit});
		   this.toolStripUsers.Location = new System.Drawing.Point(0, 0);
		   this.toolStripUsers.Name = "toolStripUsers";
		   this.toolStripUsers.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
		   this.toolStripUsers.Size = new System.Drawing.Size(415, 31);
		   this.toolStripUsers.TabIndex = 0;
		   this.toolStripUsers.Text = "toolStrip1";
		   // 
		   // toolBtnAdd
		   // 
		   this.toolBtnAdd.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnAdd.Image")));
		   this.toolBtnAdd.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		   this.toolBtnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
		   this.toolBtnAdd.Name = "toolBtnAdd";
		   this.toolBtnAdd.Size = new System.Drawing.Size(54, 28);
		   this.toolBtnAdd.Text = "&Add";
		   this.toolBtnAdd.Click += new System.EventHandler(this.toolBtnAdd_Click);
		   // 
		   // toolBtnRemove
		   // 
		   this.toolBtnRemove.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnRemove.Image")));
		   this.toolBtnRemove.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		   this.toolBtnRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
		   this.toolBtnRemove.Name = "toolBtnRemove";
		   this.toolBtnRemove.Size = new System.Drawing.Size(74, 28);
		   this.toolBtnRemove.Text = "&Remove";
		   this.toolBtnRemove.Click += new System.EventHandler(this.toolBtnRemove_Click);
		   // 
		   // toolBtnEdit
		   // 
		   this.toolBtnEdit.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnEdit.Image")));
		   this.toolBtnEdit.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		   this.toolBtnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
		   this.toolBtnEdit.Name = "toolBtnEdit";
		   this.toolBtnEdit.Size = new System.Drawing.Size(53, 28);
		   this.toolBtnEdit.Text = "&Edit";
		   this.toolBtnEdit.Click += new System.EventHandler(this.toolBtnEdit_Click);
		   // 
		   // btnSave
		   // 
		   this.btnSave.Location = new System.Drawing.Point(274, 441);
		   this.btnSave.Name = "btnSave";
		   this.btnSave.Size = new System.Drawing.Size(75, 23);
		   this.btnSave.TabIndex = 10;
		   this.btnSave.Text = "&Save";
		   this.btnSave.UseVisualStyleBackColor = true;
		   this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
		   // 
		   // btnCancel
		   // 
		   this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		   this.btnCancel.Location = new System.Drawing.Point(355, 441);
		   this.btnCancel.Name = "btnCancel";
		   this.btnCancel.Size = new System.Drawing.Size(75, 23);
		   this.btnCancel.TabIndex = 11;
		   this.btnCancel.Text = "&Cancel";
		   this.btnCancel.UseVisualStyleBackColor = true;
		   // 
		   // label3
		   // 
		   this.label3.AutoSize = true;
		   this.label3.Location = new System.Drawing.Point(12, 32);
		   this.label3.Name = "label3";
		   this.label3.Size = new System.Drawing.Size(38, 13);
		   this.label3.TabIndex = 1;
		   this.label3.Text = "&Name:";
		   // 
		   // textName
		   // 
		   this.textName.Location = new System.Drawing.Point(34, 48);
		   this.textName.MaxLength = 256;
		   this.textName.Name = "textName";
		   this.textName.Size = new System.Drawing.Size(243, 20);
		   this.textName.TabIndex = 2;
		   // 
		   // AddOverrideForm
		   // 
		   this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		   this.CancelButton = this.btnCancel;
		   this.ClientSize = new System.Drawing.Size(442, 476);
		   this.Controls.Add(this.textName);
		   this.Controls.Add(this.label3);
		   this.Controls.Add(this.btnCancel);
		   this.Controls.Add(this.btnSave);
		   this.Controls.Add(this.panelUsers);
		   this.Controls.Add(this.panel1);
		   this.Controls.Add(this.label2);
		   this.Controls.Add(this.panelFallback);
		   this.Controls.Add(this.checkOverFallback);
		   this.Controls.Add(this.txtDelayTime);
		   this.Controls.Add(this.checkOverDelay);
		   this.Controls.Add(this.label1);
		   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
		   this.MinimumSize = new System.Drawing.Size(450, 500);
		   this.Name = "AddOverrideForm";
		   this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		   this.Text = "Override Settings";
		   this.SizeChanged += new System.EventHandler(this.AddOverrideForm_SizeChanged);
		   this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddOverrideForm_FormClosing);
		   this.panelFallback.ResumeLayout(false);
		   this.panelFallback.PerformLayout();
		   this.panel1.ResumeLayout(false);
		   this.panel1.PerformLayout();
		   this.panelUsers.ResumeLayout(false);
		   this.panelUsers.PerformLayout();
		   this.toolStripUsers.ResumeLayout(false);
		   this.toolStripUsers.PerformLayout();
		   this.ResumeLayout(false);
		   this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkOverDelay;
        private System.Windows.Forms.TextBox txtDelayTime;
        private System.Windows.Forms.CheckBox checkOverFallback;
        private System.Windows.Forms.Panel panelFallback;
        private System.Windows.Forms.RadioButton radioDeliverRecall;
        private System.Windows.Forms.RadioButton radioDelRecall;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton radioOverSender;
        private System.Windows.Forms.RadioButton radioOverRecip;
        private System.Windows.Forms.Panel panelUsers;
        private System.Windows.Forms.ListView listUsers;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ToolStrip toolStripUsers;
        private System.Windows.Forms.ToolStripButton toolBtnAdd;
        private System.Windows.Forms.ToolStripButton toolBtnRemove;
        private System.Windows.Forms.ToolStripButton toolBtnEdit;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textName;
        private System.Windows.Forms.RadioButton radioOverAllRecip;
    }
}
