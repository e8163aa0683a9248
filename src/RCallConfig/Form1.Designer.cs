namespace RCallConfig {
  partial class Form1 {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
      this.toolMain = new System.Windows.Forms.ToolStrip();
      this.btnApplyCfg = new System.Windows.Forms.ToolStripButton();
      this.btnCloseCfg = new System.Windows.Forms.ToolStripButton();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.treeView1 = new System.Windows.Forms.TreeView();
      this.toolMain.SuspendLayout();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.SuspendLayout();
      //
      // toolMain
      //
      this.toolMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnApplyCfg,
            this.btnCloseCfg});
      this.toolMain.Location = new System.Drawing.Point(0, 0);
      this.toolMain.Name = "toolMain";
      this.toolMain.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
      this.toolMain.Size = new System.Drawing.Size(592, 31);
      this.toolMain.TabIndex = 0;
      this.toolMain.Text = "toolStrip1";
      //
      // btnApplyCfg
      //
      this.btnApplyCfg.Enabled = false;
      this.btnApplyCfg.Image = ((System.Drawing.Image)(resources.GetObject("btnApplyCfg.Image")));
      this.btnApplyCfg.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.btnApplyCfg.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnApplyCfg.Name = "btnApplyCfg";
      this.btnApplyCfg.Size = new System.Drawing.Size(62, 28);
      this.btnApplyCfg.Text = "&Apply";
      this.btnApplyCfg.Click += new System.EventHandler(this.btnApply_Click);
      //
      // btnCloseCfg
      //
      this.btnCloseCfg.Image = ((System.Drawing.Image)(resources.GetObject("btnCloseCfg.Image")));
      this.btnCloseCfg.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.btnCloseCfg.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnCloseCfg.Name = "btnCloseCfg";
      this.btnCloseCfg.Size = new System.Drawing.Size(61, 28);
      this.btnCloseCfg.Text = "&Close";
      this.btnCloseCfg.Click += new System.EventHandler(this.btnCloseCfg_Click);
      //
      // splitContainer1
      //
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 31);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Panel1.Controls.Add(this.treeView1);
      this.splitContainer1.Size = new System.Drawing.Size(592, 392);
      this.splitContainer1.SplitterDistance = 159;
      this.splitContainer1.TabIndex = 1;
      this.splitContainer1.TabStop = false;
      //
      // treeView1
      //
      this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeView1.Location = new System.Drawing.Point(0, 0);
      this.treeView1.Name = "treeView1";
      this.treeView1.Size = new System.Drawing.Size(159, 392);
      this.treeView1.TabIndex = 0;
      this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
      this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
      //
      // Form1
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(592, 423);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.toolMain);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MinimumSize = new System.Drawing.Size(600, 450);
      this.Name = "Form1";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "ZaldeRia Message Recall Configuration";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
      this.toolMain.ResumeLayout(false);
      this.toolMain.PerformLayout();
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.ToolStrip toolMain;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.TreeView treeView1;
    private System.Windows.Forms.ToolStripButton btnApplyCfg;
    private System.Windows.Forms.ToolStripButton btnCloseCfg;
  }
}
