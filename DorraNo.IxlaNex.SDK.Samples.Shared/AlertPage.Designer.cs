namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	partial class AlertPage {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.m_txtFilterString = new System.Windows.Forms.TextBox();
			this.m_btnSelectWires = new System.Windows.Forms.LinkLabel();
			this.m_btnStartStreaming = new System.Windows.Forms.Button();
			this.m_btnUpdate = new System.Windows.Forms.Button();
			this.m_btnClose = new System.Windows.Forms.Button();
			this.m_chkBackFills = new System.Windows.Forms.CheckBox();
			this.m_chkShowAll = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_rdMetaDataTickerCodes = new System.Windows.Forms.RadioButton();
			this.m_rdMetaDataCodesOnly = new System.Windows.Forms.RadioButton();
			this.m_rdMetaDataTickerOnly = new System.Windows.Forms.RadioButton();
			this.m_rdMetaDataNone = new System.Windows.Forms.RadioButton();
			this.m_chkEnableRelevance = new System.Windows.Forms.CheckBox();
			this.m_nRelevance = new System.Windows.Forms.TrackBar();
			this.m_btnStopStreaming = new System.Windows.Forms.Button();
			this.m_HLContext = new HeadlineContext();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nRelevance)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Filter:";
			// 
			// m_txtFilterString
			// 
			this.m_txtFilterString.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_txtFilterString.Location = new System.Drawing.Point(42, 9);
			this.m_txtFilterString.Name = "m_txtFilterString";
			this.m_txtFilterString.Size = new System.Drawing.Size(525, 28);
			this.m_txtFilterString.TabIndex = 2;
			// 
			// m_btnSelectWires
			// 
			this.m_btnSelectWires.AutoSize = true;
			this.m_btnSelectWires.Location = new System.Drawing.Point(187, 42);
			this.m_btnSelectWires.Name = "m_btnSelectWires";
			this.m_btnSelectWires.Size = new System.Drawing.Size(67, 13);
			this.m_btnSelectWires.TabIndex = 3;
			this.m_btnSelectWires.TabStop = true;
			this.m_btnSelectWires.Text = "Select Wires";
			this.m_btnSelectWires.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_btnSelectWires_LinkClicked);
			// 
			// m_btnStartStreaming
			// 
			this.m_btnStartStreaming.AutoSize = true;
			this.m_btnStartStreaming.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_btnStartStreaming.Location = new System.Drawing.Point(573, 7);
			this.m_btnStartStreaming.Name = "m_btnStartStreaming";
			this.m_btnStartStreaming.Size = new System.Drawing.Size(89, 23);
			this.m_btnStartStreaming.TabIndex = 4;
			this.m_btnStartStreaming.Text = "Start Streaming";
			this.m_btnStartStreaming.UseVisualStyleBackColor = true;
			this.m_btnStartStreaming.Click += new System.EventHandler(this.m_btnStartStreaming_Click);
			// 
			// m_btnUpdate
			// 
			this.m_btnUpdate.AutoSize = true;
			this.m_btnUpdate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_btnUpdate.Location = new System.Drawing.Point(790, 7);
			this.m_btnUpdate.Name = "m_btnUpdate";
			this.m_btnUpdate.Size = new System.Drawing.Size(52, 23);
			this.m_btnUpdate.TabIndex = 5;
			this.m_btnUpdate.Text = "Update";
			this.m_btnUpdate.UseVisualStyleBackColor = true;
			this.m_btnUpdate.Click += new System.EventHandler(this.m_btnUpdate_Click);
			// 
			// m_btnClose
			// 
			this.m_btnClose.AutoSize = true;
			this.m_btnClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_btnClose.Location = new System.Drawing.Point(862, 7);
			this.m_btnClose.Name = "m_btnClose";
			this.m_btnClose.Size = new System.Drawing.Size(43, 23);
			this.m_btnClose.TabIndex = 6;
			this.m_btnClose.Text = "Close";
			this.m_btnClose.UseVisualStyleBackColor = true;
			this.m_btnClose.Click += new System.EventHandler(this.m_btnClose_Click);
			// 
			// m_chkBackFills
			// 
			this.m_chkBackFills.AutoSize = true;
			this.m_chkBackFills.Location = new System.Drawing.Point(7, 41);
			this.m_chkBackFills.Name = "m_chkBackFills";
			this.m_chkBackFills.Size = new System.Drawing.Size(68, 17);
			this.m_chkBackFills.TabIndex = 7;
			this.m_chkBackFills.Text = "BackFills";
			this.m_chkBackFills.UseVisualStyleBackColor = true;
			// 
			// m_chkShowAll
			// 
			this.m_chkShowAll.AutoSize = true;
			this.m_chkShowAll.Location = new System.Drawing.Point(91, 41);
			this.m_chkShowAll.Name = "m_chkShowAll";
			this.m_chkShowAll.Size = new System.Drawing.Size(67, 17);
			this.m_chkShowAll.TabIndex = 8;
			this.m_chkShowAll.Text = "Show All";
			this.m_chkShowAll.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_rdMetaDataTickerCodes);
			this.groupBox1.Controls.Add(this.m_rdMetaDataCodesOnly);
			this.groupBox1.Controls.Add(this.m_rdMetaDataTickerOnly);
			this.groupBox1.Controls.Add(this.m_rdMetaDataNone);
			this.groupBox1.Location = new System.Drawing.Point(542, 38);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(363, 41);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "MetaData:";
			// 
			// m_rdMetaDataTickerCodes
			// 
			this.m_rdMetaDataTickerCodes.AutoSize = true;
			this.m_rdMetaDataTickerCodes.Location = new System.Drawing.Point(238, 18);
			this.m_rdMetaDataTickerCodes.Name = "m_rdMetaDataTickerCodes";
			this.m_rdMetaDataTickerCodes.Size = new System.Drawing.Size(114, 17);
			this.m_rdMetaDataTickerCodes.TabIndex = 3;
			this.m_rdMetaDataTickerCodes.Text = "Tickers and Codes";
			this.m_rdMetaDataTickerCodes.UseVisualStyleBackColor = true;
			// 
			// m_rdMetaDataCodesOnly
			// 
			this.m_rdMetaDataCodesOnly.AutoSize = true;
			this.m_rdMetaDataCodesOnly.Location = new System.Drawing.Point(153, 18);
			this.m_rdMetaDataCodesOnly.Name = "m_rdMetaDataCodesOnly";
			this.m_rdMetaDataCodesOnly.Size = new System.Drawing.Size(79, 17);
			this.m_rdMetaDataCodesOnly.TabIndex = 2;
			this.m_rdMetaDataCodesOnly.Text = "Codes Only";
			this.m_rdMetaDataCodesOnly.UseVisualStyleBackColor = true;
			// 
			// m_rdMetaDataTickerOnly
			// 
			this.m_rdMetaDataTickerOnly.AutoSize = true;
			this.m_rdMetaDataTickerOnly.Location = new System.Drawing.Point(63, 18);
			this.m_rdMetaDataTickerOnly.Name = "m_rdMetaDataTickerOnly";
			this.m_rdMetaDataTickerOnly.Size = new System.Drawing.Size(84, 17);
			this.m_rdMetaDataTickerOnly.TabIndex = 1;
			this.m_rdMetaDataTickerOnly.Text = "Tickers Only";
			this.m_rdMetaDataTickerOnly.UseVisualStyleBackColor = true;
			// 
			// m_rdMetaDataNone
			// 
			this.m_rdMetaDataNone.AutoSize = true;
			this.m_rdMetaDataNone.Checked = true;
			this.m_rdMetaDataNone.Location = new System.Drawing.Point(6, 18);
			this.m_rdMetaDataNone.Name = "m_rdMetaDataNone";
			this.m_rdMetaDataNone.Size = new System.Drawing.Size(51, 17);
			this.m_rdMetaDataNone.TabIndex = 0;
			this.m_rdMetaDataNone.TabStop = true;
			this.m_rdMetaDataNone.Text = "None";
			this.m_rdMetaDataNone.UseVisualStyleBackColor = true;
			// 
			// m_chkEnableRelevance
			// 
			this.m_chkEnableRelevance.AutoSize = true;
			this.m_chkEnableRelevance.Location = new System.Drawing.Point(294, 54);
			this.m_chkEnableRelevance.Name = "m_chkEnableRelevance";
			this.m_chkEnableRelevance.Size = new System.Drawing.Size(114, 17);
			this.m_chkEnableRelevance.TabIndex = 42;
			this.m_chkEnableRelevance.Text = "Enable Relevance";
			this.m_chkEnableRelevance.UseVisualStyleBackColor = true;
			this.m_chkEnableRelevance.CheckedChanged += new System.EventHandler(this.m_chkEnableRelevance_CheckedChanged);
			// 
			// m_nRelevance
			// 
			this.m_nRelevance.AutoSize = false;
			this.m_nRelevance.Enabled = false;
			this.m_nRelevance.Location = new System.Drawing.Point(414, 42);
			this.m_nRelevance.Maximum = 9;
			this.m_nRelevance.Name = "m_nRelevance";
			this.m_nRelevance.Size = new System.Drawing.Size(122, 29);
			this.m_nRelevance.TabIndex = 40;
			this.m_nRelevance.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			// 
			// m_btnStopStreaming
			// 
			this.m_btnStopStreaming.AutoSize = true;
			this.m_btnStopStreaming.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_btnStopStreaming.Location = new System.Drawing.Point(685, 7);
			this.m_btnStopStreaming.Name = "m_btnStopStreaming";
			this.m_btnStopStreaming.Size = new System.Drawing.Size(89, 23);
			this.m_btnStopStreaming.TabIndex = 43;
			this.m_btnStopStreaming.Text = "Stop Streaming";
			this.m_btnStopStreaming.UseVisualStyleBackColor = true;
			this.m_btnStopStreaming.Click += new System.EventHandler(this.m_btnStopStreaming_Click);
			// 
			// m_HLContext
			// 
			this.m_HLContext.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_HLContext.BackColor = System.Drawing.SystemColors.Control;
			this.m_HLContext.Location = new System.Drawing.Point(3, 83);
			this.m_HLContext.Name = "m_HLContext";
			this.m_HLContext.Size = new System.Drawing.Size(920, 619);
			this.m_HLContext.TabIndex = 10;
			// 
			// AlertPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.m_btnStopStreaming);
			this.Controls.Add(this.m_chkEnableRelevance);
			this.Controls.Add(this.m_nRelevance);
			this.Controls.Add(this.m_HLContext);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.m_chkShowAll);
			this.Controls.Add(this.m_chkBackFills);
			this.Controls.Add(this.m_btnClose);
			this.Controls.Add(this.m_btnUpdate);
			this.Controls.Add(this.m_btnStartStreaming);
			this.Controls.Add(this.m_btnSelectWires);
			this.Controls.Add(this.m_txtFilterString);
			this.Controls.Add(this.label1);
			this.Name = "AlertPage";
			this.Size = new System.Drawing.Size(926, 705);
			this.Load += new System.EventHandler(this.ProfilePage_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_nRelevance)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_txtFilterString;
		private System.Windows.Forms.LinkLabel m_btnSelectWires;
		private System.Windows.Forms.Button m_btnStartStreaming;
		private System.Windows.Forms.Button m_btnUpdate;
		private System.Windows.Forms.Button m_btnClose;
		private System.Windows.Forms.CheckBox m_chkBackFills;
		private System.Windows.Forms.CheckBox m_chkShowAll;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton m_rdMetaDataTickerCodes;
		private System.Windows.Forms.RadioButton m_rdMetaDataCodesOnly;
		private System.Windows.Forms.RadioButton m_rdMetaDataTickerOnly;
		private System.Windows.Forms.RadioButton m_rdMetaDataNone;
		private HeadlineContext m_HLContext;
		private System.Windows.Forms.CheckBox m_chkEnableRelevance;
		private System.Windows.Forms.TrackBar m_nRelevance;
		private System.Windows.Forms.Button m_btnStopStreaming;
	}
}
