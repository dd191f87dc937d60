namespace FeedbackOnline
{
    partial class FeedbackForm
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

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.webView = new WUL.Ctrls.GMBWebBrowser();
            this.pnlError = new WUL.Ctrls.GPanel();
            this.gImage1 = new WUL.Ctrls.GImage();
            this.lbInfo = new WUL.Ctrls.GLabel();
            this.pnlError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).BeginInit();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(1, 0);
            this.webView.Name = "webView";
            this.webView.Size = new System.Drawing.Size(400, 600);
            this.webView.TabStop = true;
            this.webView.NewWindow2 += new WUL.Ctrls.WebBrowserNewWindow2EventHandler(this.webView_NewWindow2);
            // 
            // pnlError
            // 
            this.pnlError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlError.GControls.Add(this.gImage1);
            this.pnlError.GControls.Add(this.lbInfo);
            this.pnlError.Location = new System.Drawing.Point(1, 0);
            this.pnlError.Name = "pnlError";
            this.pnlError.Size = new System.Drawing.Size(394, 611);
            this.pnlError.Visible = false;
            // 
            // gImage1
            // 
            this.gImage1.Location = new System.Drawing.Point(113, 232);
            this.gImage1.Name = "gImage1";
            this.gImage1.Size = new System.Drawing.Size(160, 112);
            this.gImage1.SkinName = "imgNetError";
            // 
            // lbInfo
            // 
            this.lbInfo.AutoHeight = true;
            this.lbInfo.Font = new System.Drawing.Font("Tahoma", 10.5F);
            this.lbInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(133)))), ((int)(((byte)(133)))), ((int)(((byte)(133)))));
            this.lbInfo.Location = new System.Drawing.Point(49, 356);
            this.lbInfo.MaximumSize = new System.Drawing.Size(300, 0);
            this.lbInfo.MinimumSize = new System.Drawing.Size(300, 0);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(300, 17);
            this.lbInfo.Text = " ";
            this.lbInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FeedbackForm
            // 
            this.AppearTransition.AnimateType = WUL.Forms.WindowAnimateType.None;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(400, 600);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.FullSkin = true;
            this.GControls.Add(this.webView);
            this.GControls.Add(this.pnlError);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 600);
            this.Name = "FeedbackForm";
            this.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.SkinName = "FeedbackOnlineForm";
            this.SmoothScroll = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Customer Service";
            this.pnlError.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gImage1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private WUL.Ctrls.GMBWebBrowser webView;
    }
}
