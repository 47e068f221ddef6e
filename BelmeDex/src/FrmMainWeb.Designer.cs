namespace BelmeDex
{
    partial class FrmMainWeb
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMainWeb));
            this.dSkinBaseControl1 = new DSkin.Controls.DSkinBaseControl();
            this.dSkinBaseControlBg = new DSkin.Controls.DSkinBaseControl();
            this.duiPicBg = new DSkin.DirectUI.DuiPictureBox();
            this.duiLblBg = new DSkin.DirectUI.DuiLabel();
            this.contextMenuStripIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiShowForm = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExitApp = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripIcon.SuspendLayout();
            this.SuspendLayout();
            // 
            // dSkinBaseControl1
            // 
            this.dSkinBaseControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dSkinBaseControl1.Borders.AllColor = System.Drawing.Color.FromArgb(246, 248, 251);
            this.dSkinBaseControl1.Borders.AllWidth = 0;
            this.dSkinBaseControl1.Borders.BottomColor = System.Drawing.Color.FromArgb(246, 248, 251);
            this.dSkinBaseControl1.Borders.BottomWidth = 0;
            this.dSkinBaseControl1.Borders.LeftColor = System.Drawing.Color.FromArgb(246, 248, 251);
            this.dSkinBaseControl1.Borders.LeftWidth = 0;
            this.dSkinBaseControl1.Borders.RightColor = System.Drawing.Color.FromArgb(246, 248, 251);
            this.dSkinBaseControl1.Borders.RightWidth = 0;
            this.dSkinBaseControl1.Borders.TopColor = System.Drawing.Color.FromArgb(246, 248, 251);
            this.dSkinBaseControl1.Borders.TopWidth = 0;
            this.dSkinBaseControl1.Location = new System.Drawing.Point(0, 0);
            this.dSkinBaseControl1.Name = "dSkinBaseControl1";
            this.dSkinBaseControl1.Size = new System.Drawing.Size(905, 580);
            this.dSkinBaseControl1.TabIndex = 0;
            this.dSkinBaseControl1.Text = "dSkinBaseControl1";
            // 
            // dSkinBaseControlBg
            // 
            this.dSkinBaseControlBg.BackgroundImage = global::BelmeDex.Properties.Resources.loading_bg;
            this.dSkinBaseControlBg.DUIControls.Add(this.duiPicBg);
            this.dSkinBaseControlBg.DUIControls.Add(this.duiLblBg);
            this.dSkinBaseControlBg.Location = new System.Drawing.Point(280, 79);
            this.dSkinBaseControlBg.Name = "dSkinBaseControlBg";
            this.dSkinBaseControlBg.Size = new System.Drawing.Size(380, 380);
            this.dSkinBaseControlBg.TabIndex = 5;
            this.dSkinBaseControlBg.Text = "dSkinBaseControl2";
            // 
            // duiPicBg
            // 
            this.duiPicBg.AutoSize = false;
            this.duiPicBg.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.duiPicBg.Image = global::BelmeDex.Properties.Resources.loading;
            this.duiPicBg.Images = new System.Drawing.Image[] {
        global::BelmeDex.Properties.Resources.loading};
            this.duiPicBg.Location = new System.Drawing.Point(0, -10);
            this.duiPicBg.Name = "duiPicBg";
            this.duiPicBg.Size = new System.Drawing.Size(380, 362);
            this.duiPicBg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;
            this.duiPicBg.Text = "asdfasdfasdff";
            // 
            // duiLblBg
            // 
            this.duiLblBg.AutoSize = true;
            this.duiLblBg.DesignModeCanResize = false;
            this.duiLblBg.EffectValue = 0;
            this.duiLblBg.Font = new System.Drawing.Font("微软雅黑", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.duiLblBg.ForeColor = System.Drawing.Color.White;
            this.duiLblBg.Location = new System.Drawing.Point(125, 228);
            this.duiLblBg.Name = "duiLblBg";
            this.duiLblBg.Size = new System.Drawing.Size(140, 22);
            this.duiLblBg.Text = "打印组件正在启动...";
            this.duiLblBg.TextRenderMode = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // 
            // contextMenuStripIcon
            // 
            this.contextMenuStripIcon.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStripIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiShowForm,
            this.tsmiExitApp});
            this.contextMenuStripIcon.Name = "contextMenuStripIcon";
            this.contextMenuStripIcon.Size = new System.Drawing.Size(125, 48);
            // 
            // tsmiShowForm
            // 
            this.tsmiShowForm.Name = "tsmiShowForm";
            this.tsmiShowForm.Size = new System.Drawing.Size(124, 22);
            this.tsmiShowForm.Text = "显示界面";
            // 
            // tsmiExitApp
            // 
            this.tsmiExitApp.Name = "tsmiExitApp";
            this.tsmiExitApp.Size = new System.Drawing.Size(124, 22);
            this.tsmiExitApp.Text = "退 出";
            // 
            // FrmMainWeb
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.ClientSize = new System.Drawing.Size(905, 580);
            this.Controls.Add(this.dSkinBaseControlBg);
            this.Controls.Add(this.dSkinBaseControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmMainWeb";
            this.ShadowColor = System.Drawing.Color.FromArgb(153, 0, 0, 0);
            this.ShowSystemButtons = false;
            this.Text = "";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMainWeb_FormClosing);
            this.contextMenuStripIcon.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DSkin.Controls.DSkinBaseControl dSkinBaseControl1;
        private DSkin.Controls.DSkinBaseControl dSkinBaseControlBg;
        private DSkin.DirectUI.DuiPictureBox duiPicBg;
        private DSkin.DirectUI.DuiLabel duiLblBg;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripIcon;
        private System.Windows.Forms.ToolStripMenuItem tsmiShowForm;
        private System.Windows.Forms.ToolStripMenuItem tsmiExitApp;
    }
}
