namespace RCallConfig
{
    partial class GeneralProps
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtDelayTime;
        private System.Windows.Forms.Panel panelFallback;
        private System.Windows.Forms.RadioButton radioDeliverRecall;
        private System.Windows.Forms.RadioButton radioDelRecall;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelOverride;
        private System.Windows.Forms.ToolStrip toolStripUsers;
        private System.Windows.Forms.ListView listOverrides;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ToolStripButton toolBtnAdd;
        private System.Windows.Forms.ToolStripButton toolBtnRemove;
        private System.Windows.Forms.ToolStripButton toolBtnEdit;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolStripButton toolBtnUp;
        private System.Windows.Forms.ToolStripButton toolBtnDown;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralProps));
            this.label1 = new System.Windows.Forms.Label();
            this.txtDelayTime = new System.Windows.Forms.TextBox();
            this.panelFallback = new System.Windows.Forms.Panel();
            this.radioDeliverRecall = new System.Windows.Forms.RadioButton();
            this.radioDelRecall = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.panelOverride = new System.Windows.Forms.Panel();
            this.listOverrides = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.toolStripUsers = new System.Windows.Forms.ToolStrip();
            this.toolBtnAdd = new System.Windows.Forms.ToolStripButton();
            this.toolBtnRemove = new System.Windows.Forms.ToolStripButton();
            this.toolBtnEdit = new System.Windows.Forms.ToolStripButton();
            this.toolBtnUp = new System.Windows.Forms.ToolStripButton();
            this.toolBtnDown = new System.Windows.Forms.ToolStripButton();
            this.label3 = new System.Windows.Forms.Label();
            this.panelFallback.SuspendLayout();
            this.panelOverride.SuspendLayout();
            this.toolStripUsers.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Retain emails queued for (seconds):";
            // 
            // txtDelayTime
            // 
            this.txtDelayTime.Location = new System.Drawing.Point(23, 36);
            this.txtDelayTime.MaxLength = 3;
            this.txtDelayTime.Name = "txtDelayTime";
            this.txtDelayTime.Size = new System.Drawing.Size(100, 20);
            this.txtDelayTime.TabIndex = 1;
            this.txtDelayTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDelayTime_KeyPress);
            this.txtDelayTime.Validating += new System.ComponentModel.CancelEventHandler(this.txtDelayTime_Validating);
            // 
            // panelFallback
            // 
            this.panelFallback.Controls.Add(this.radioDeliverRecall);
            this.panelFallback.Controls.Add(this.radioDelRecall);
            this.panelFallback.Controls.Add(this.label2);
            this.panelFallback.Location = new System.Drawing.Point(23, 72);
            this.panelFallback.Name = "panelFallback";
            this.panelFallback.Size = new System.Drawing.Size(377, 64);
            this.panelFallback.TabIndex = 2;
            // 
            // radioDeliverRecall
            // 
            this.radioDeliverRecall.AutoSize = true;
            this.radioDeliverRecall.Location = new System.Drawing.Point(15, 39);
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
            this.radioDelRecall.Location = new System.Drawing.Point(15, 16);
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
            this.label2.Location = new System.Drawing.Point(-3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(123, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "If unable to Recall email:";
            // 
            // panelOverride
            // 
            this.panelOverride.Controls.Add(this.listOverrides);
            this.panelOverride.Controls.Add(this.toolStripUsers);
            this.panelOverride.Location = new System.Drawing.Point(0, 167);
            this.panelOverride.Name = "panelOverride";
            this.panelOverride.Size = new System.Drawing.Size(397, 233);
            this.panelOverride.TabIndex = 4;
            // 
            // listOverrides
            // 
            this.listOverrides.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listOverrides.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listOverrides.FullRowSelect = true;
            this.listOverrides.HideSelection = false;
            this.listOverrides.Location = new System.Drawing.Point(0, 31);
            this.listOverrides.Name = "listOverrides";
            this.listOverrides.Size = new System.Drawing.Size(397, 202);
            this.listOverrides.TabIndex = 1;
            this.listOverrides.UseCompatibleStateImageBehavior = false;
            this.listOverrides.View = System.Windows.Forms.View.Details;
            this.listOverrides.SelectedIndexChanged += new System.EventHandler(this.listOverrides_SelectedIndexChanged);
            this.listOverrides.DoubleClick += new System.EventHandler(this.listOverrides_DoubleClick);
            this.listOverrides.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listOverrides_KeyUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Overrides";
            this.columnHeader1.Width = 333;
            // 
            // toolStripUsers
            // 
            this.toolStripUsers.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripUsers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBtnAdd,
            this.toolBtnRemove,
            this.toolBtnEdit,
            this.toolBtnUp,
            this.toolBtnDown});
            this.toolStripUsers.Location = new System.Drawing.Point(0, 0);
            this.toolStripUsers.Name = "toolStripUsers";
            this.toolStripUsers.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
            this.toolStripUsers.Size = new System.Drawing.Size(397, 31);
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
            // toolBtnUp
            // 
            this.toolBtnUp.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnUp.Image")));
            this.toolBtnUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnUp.Name = "toolBtnUp";
            this.toolBtnUp.Size = new System.Drawing.Size(40, 28);
            this.toolBtnUp.Text = "&Up";
            this.toolBtnUp.Click += new System.EventHandler(this.toolBtnUp_Click);
            // 
            // toolBtnDown
            // 
            this.toolBtnDown.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnDown.Image")));
            this.toolBtnDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnDown.Name = "toolBtnDown";
            this.toolBtnDown.Size = new System.Drawing.Size(54, 28);
            this.toolBtnDown.Text = "&Down";
            this.toolBtnDown.Click += new System.EventHandler(this.toolBtnDown_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 148);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(223, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Override settings for these senders/recipients:";
            // 
            // GeneralProps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.panelOverride);
            this.Controls.Add(this.panelFallback);
            this.Controls.Add(this.txtDelayTime);
            this.Controls.Add(this.label1);
            this.Name = "GeneralProps";
            this.Size = new System.Drawing.Size(400, 400);
            this.SizeChanged += new System.EventHandler(this.GeneralProps_SizeChanged);
            this.panelFallback.ResumeLayout(false);
            this.panelFallback.PerformLayout();
            this.panelOverride.ResumeLayout(false);
            this.panelOverride.PerformLayout();
            this.toolStripUsers.ResumeLayout(false);
            this.toolStripUsers.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
