namespace かんたん地積測量図ver1_08
{
    partial class MainForms
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTools = new System.Windows.Forms.FlowLayoutPanel();
            this.cmbMode = new System.Windows.Forms.ComboBox();
            this.chkShowGrid = new System.Windows.Forms.CheckBox();
            this.chkShowFrame = new System.Windows.Forms.CheckBox();
            this.btnSansha = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.panelCanvas = new System.Windows.Forms.Panel();
            this.canvas = new System.Windows.Forms.PictureBox();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.panelTools.SuspendLayout();
            this.panelCanvas.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTools
            // 
            this.panelTools.Controls.Add(this.cmbMode);
            this.panelTools.Controls.Add(this.chkShowGrid);
            this.panelTools.Controls.Add(this.chkShowFrame);
            this.panelTools.Controls.Add(this.btnSansha);
            this.panelTools.Controls.Add(this.btnExport);
            this.panelTools.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTools.Location = new System.Drawing.Point(0, 0);
            this.panelTools.Name = "panelTools";
            this.panelTools.Size = new System.Drawing.Size(1184, 32);
            this.panelTools.TabIndex = 0;
            // 
            // cmbMode
            // 
            this.cmbMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMode.Items.AddRange(new object[] {
            "選択",
            "線",
            "円",
            "法面記号",
            "境界標",
            "文字",
            "画像"});
            this.cmbMode.Name = "cmbMode";
            this.cmbMode.Size = new System.Drawing.Size(100, 20);
            this.cmbMode.TabIndex = 0;
            this.cmbMode.SelectedIndexChanged += new System.EventHandler(this.cmbMode_SelectedIndexChanged);
            // 
            // chkShowGrid
            // 
            this.chkShowGrid.AutoSize = true;
            this.chkShowGrid.Name = "chkShowGrid";
            this.chkShowGrid.TabIndex = 1;
            this.chkShowGrid.Text = "グリッド表示";
            this.chkShowGrid.UseVisualStyleBackColor = true;
            this.chkShowGrid.CheckedChanged += new System.EventHandler(this.chkShowGrid_CheckedChanged);
            // 
            // chkShowFrame
            // 
            this.chkShowFrame.AutoSize = true;
            this.chkShowFrame.Checked = true;
            this.chkShowFrame.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowFrame.Name = "chkShowFrame";
            this.chkShowFrame.TabIndex = 2;
            this.chkShowFrame.Text = "図面枠";
            this.chkShowFrame.UseVisualStyleBackColor = true;
            this.chkShowFrame.CheckedChanged += new System.EventHandler(this.chkShowFrame_CheckedChanged);
            // 
            // btnSansha
            // 
            this.btnSansha.AutoSize = true;
            this.btnSansha.Name = "btnSansha";
            this.btnSansha.TabIndex = 3;
            this.btnSansha.Text = "求積表";
            this.btnSansha.UseVisualStyleBackColor = true;
            this.btnSansha.Click += new System.EventHandler(this.btnSansha_Click);
            // 
            // btnExport
            // 
            this.btnExport.AutoSize = true;
            this.btnExport.Name = "btnExport";
            this.btnExport.TabIndex = 4;
            this.btnExport.Text = "画像出力";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // panelCanvas
            // 
            this.panelCanvas.AutoScroll = true;
            this.panelCanvas.BackColor = System.Drawing.Color.Gray;
            this.panelCanvas.Controls.Add(this.canvas);
            this.panelCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCanvas.Location = new System.Drawing.Point(0, 32);
            this.panelCanvas.Name = "panelCanvas";
            this.panelCanvas.Size = new System.Drawing.Size(1184, 729);
            this.panelCanvas.TabIndex = 3;
            // 
            // canvas
            // 
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(1123, 794);
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.Paint += new System.Windows.Forms.PaintEventHandler(this.canvas_Paint);
            this.canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseDown);
            this.canvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseUp);
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
            this.propertyGrid.Location = new System.Drawing.Point(904, 32);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(280, 729);
            this.propertyGrid.TabIndex = 4;
            this.propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);
            // 
            // MainForms
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1184, 761);
            this.Controls.Add(this.panelCanvas);
            this.Controls.Add(this.propertyGrid);
            this.Controls.Add(this.panelTools);
            this.Name = "MainForms";
            this.Text = "地積測量図";
            this.panelTools.ResumeLayout(false);
            this.panelTools.PerformLayout();
            this.panelCanvas.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel panelTools;
        private System.Windows.Forms.ComboBox cmbMode;
        private System.Windows.Forms.CheckBox chkShowGrid;
        private System.Windows.Forms.CheckBox chkShowFrame;
        private System.Windows.Forms.Button btnSansha;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Panel panelCanvas;
        private System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.PropertyGrid propertyGrid;
    }
}
