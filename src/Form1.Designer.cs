namespace DocUpdate
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.bttRefresh = new System.Windows.Forms.Button();
            this.dgvResult = new System.Windows.Forms.DataGridView();
            this.cbbCategories = new System.Windows.Forms.ComboBox();
            this.bttOpenDoc = new System.Windows.Forms.Button();
            this.lblSearch = new System.Windows.Forms.Label();
            this.tbxSearch = new System.Windows.Forms.TextBox();
            this.bttSearchAgain = new System.Windows.Forms.Button();
            this.lblContext = new System.Windows.Forms.Label();
            this.chbDontCacheNextFile = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).BeginInit();
            this.SuspendLayout();
            // 
            // bttRefresh
            // 
            this.bttRefresh.Location = new System.Drawing.Point(339, 4);
            this.bttRefresh.Name = "bttRefresh";
            this.bttRefresh.Size = new System.Drawing.Size(75, 21);
            this.bttRefresh.TabIndex = 2;
            this.bttRefresh.TabStop = false;
            this.bttRefresh.Text = "<undefined>";
            this.bttRefresh.UseVisualStyleBackColor = true;
            this.bttRefresh.Click += new System.EventHandler(this.bttRefresh_Click);
            // 
            // dgvResult
            // 
            this.dgvResult.AllowUserToAddRows = false;
            this.dgvResult.AllowUserToDeleteRows = false;
            this.dgvResult.AllowUserToOrderColumns = true;
            this.dgvResult.AllowUserToResizeRows = false;
            this.dgvResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvResult.ColumnHeadersHeight = 20;
            this.dgvResult.Location = new System.Drawing.Point(1, 57);
            this.dgvResult.MultiSelect = false;
            this.dgvResult.Name = "dgvResult";
            this.dgvResult.ReadOnly = true;
            this.dgvResult.RowHeadersWidth = 20;
            this.dgvResult.RowTemplate.Height = 18;
            this.dgvResult.Size = new System.Drawing.Size(494, 436);
            this.dgvResult.TabIndex = 1;
            this.dgvResult.TabStop = false;
            this.dgvResult.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvResult_CellDoubleClick);
            // 
            // cbbCategories
            // 
            this.cbbCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbCategories.FormattingEnabled = true;
            this.cbbCategories.Location = new System.Drawing.Point(65, 4);
            this.cbbCategories.Name = "cbbCategories";
            this.cbbCategories.Size = new System.Drawing.Size(268, 21);
            this.cbbCategories.TabIndex = 0;
            this.cbbCategories.TabStop = false;
            this.cbbCategories.SelectedIndexChanged += new System.EventHandler(this.cbbCategories_SelectedIndexChanged);
            // 
            // bttOpenDoc
            // 
            this.bttOpenDoc.Location = new System.Drawing.Point(420, 4);
            this.bttOpenDoc.Name = "bttOpenDoc";
            this.bttOpenDoc.Size = new System.Drawing.Size(75, 21);
            this.bttOpenDoc.TabIndex = 3;
            this.bttOpenDoc.TabStop = false;
            this.bttOpenDoc.Text = "<undefined>";
            this.bttOpenDoc.UseVisualStyleBackColor = true;
            this.bttOpenDoc.Click += new System.EventHandler(this.bttOpenDoc_Click);
            // 
            // lblSearch
            // 
            this.lblSearch.AutoSize = true;
            this.lblSearch.Location = new System.Drawing.Point(1, 35);
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new System.Drawing.Size(66, 13);
            this.lblSearch.TabIndex = 5;
            this.lblSearch.Text = "<undefined>";
            // 
            // tbxSearch
            // 
            this.tbxSearch.Location = new System.Drawing.Point(65, 31);
            this.tbxSearch.Name = "tbxSearch";
            this.tbxSearch.Size = new System.Drawing.Size(349, 20);
            this.tbxSearch.TabIndex = 6;
            this.tbxSearch.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbxSearch_KeyUp);
            // 
            // bttSearchAgain
            // 
            this.bttSearchAgain.Location = new System.Drawing.Point(420, 32);
            this.bttSearchAgain.Name = "bttSearchAgain";
            this.bttSearchAgain.Size = new System.Drawing.Size(75, 21);
            this.bttSearchAgain.TabIndex = 7;
            this.bttSearchAgain.TabStop = false;
            this.bttSearchAgain.Text = "<undefined>";
            this.bttSearchAgain.UseVisualStyleBackColor = true;
            this.bttSearchAgain.Click += new System.EventHandler(this.bttSearchAgain_Click);
            // 
            // lblContext
            // 
            this.lblContext.AutoSize = true;
            this.lblContext.Location = new System.Drawing.Point(1, 8);
            this.lblContext.Name = "lblContext";
            this.lblContext.Size = new System.Drawing.Size(66, 13);
            this.lblContext.TabIndex = 8;
            this.lblContext.Text = "<undefined>";
            // 
            // chbDontCacheNextFile
            // 
            this.chbDontCacheNextFile.AutoSize = true;
            this.chbDontCacheNextFile.Location = new System.Drawing.Point(506, 7);
            this.chbDontCacheNextFile.Name = "chbDontCacheNextFile";
            this.chbDontCacheNextFile.Size = new System.Drawing.Size(85, 17);
            this.chbDontCacheNextFile.TabIndex = 9;
            this.chbDontCacheNextFile.TabStop = false;
            this.chbDontCacheNextFile.Text = "<undefined>";
            this.chbDontCacheNextFile.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(497, 494);
            this.Controls.Add(this.chbDontCacheNextFile);
            this.Controls.Add(this.lblContext);
            this.Controls.Add(this.bttSearchAgain);
            this.Controls.Add(this.tbxSearch);
            this.Controls.Add(this.lblSearch);
            this.Controls.Add(this.bttOpenDoc);
            this.Controls.Add(this.cbbCategories);
            this.Controls.Add(this.dgvResult);
            this.Controls.Add(this.bttRefresh);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Activated += new System.EventHandler(this.Form1_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button bttRefresh;
        private System.Windows.Forms.DataGridView dgvResult;
        private System.Windows.Forms.ComboBox cbbCategories;
        private System.Windows.Forms.Button bttOpenDoc;
        private System.Windows.Forms.Label lblSearch;
        private System.Windows.Forms.TextBox tbxSearch;
        private System.Windows.Forms.Button bttSearchAgain;
        private System.Windows.Forms.Label lblContext;
        private System.Windows.Forms.CheckBox chbDontCacheNextFile;
    }
}
