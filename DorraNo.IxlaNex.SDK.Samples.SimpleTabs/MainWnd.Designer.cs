using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleTabs
{
	partial class MainWnd
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer Code

		private void InitializeComponent()
		{
			m_btnNewProfile = new Button();
			m_btnNewSearch = new Button();
			m_btnExit = new Button();
			m_tabPages = new TabControl();
			m_btnCxnStatus = new Button();
			SuspendLayout();
			// 
			// m_btnNewProfile
			// 
			m_btnNewProfile.AutoSize = true;
			m_btnNewProfile.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_btnNewProfile.Location = new Point(12, 3);
			m_btnNewProfile.Name = "m_btnNewProfile";
			m_btnNewProfile.Size = new Size(71, 23);
			m_btnNewProfile.TabIndex = 0;
			m_btnNewProfile.Text = "New Profile";
			m_btnNewProfile.UseVisualStyleBackColor = true;
			m_btnNewProfile.Click += new EventHandler(m_btnNewProfile_Click);
			// 
			// m_btnNewSearch
			// 
			m_btnNewSearch.AutoSize = true;
			m_btnNewSearch.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_btnNewSearch.Location = new Point(123, 3);
			m_btnNewSearch.Name = "m_btnNewSearch";
			m_btnNewSearch.Size = new Size(76, 23);
			m_btnNewSearch.TabIndex = 1;
			m_btnNewSearch.Text = "New Search";
			m_btnNewSearch.UseVisualStyleBackColor = true;
			m_btnNewSearch.Click += new EventHandler(m_btnNewSearch_Click);
			// 
			// m_btnExit
			// 
			m_btnExit.AutoSize = true;
			m_btnExit.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_btnExit.Location = new Point(241, 3);
			m_btnExit.Name = "m_btnExit";
			m_btnExit.Size = new Size(34, 23);
			m_btnExit.TabIndex = 2;
			m_btnExit.Text = "Exit";
			m_btnExit.UseVisualStyleBackColor = true;
			m_btnExit.Click += new EventHandler(m_btnExit_Click);
			// 
			// m_tabPages
			// 
			m_tabPages.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right));
			m_tabPages.Location = new Point(-1, 32);
			m_tabPages.Name = "m_tabPages";
			m_tabPages.SelectedIndex = 0;
			m_tabPages.Size = new Size(956, 716);
			m_tabPages.TabIndex = 3;
			// 
			// m_btnCxnStatus
			// 
			m_btnCxnStatus.AutoSize = true;
			m_btnCxnStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_btnCxnStatus.BackColor = Color.LimeGreen;
			m_btnCxnStatus.Location = new Point(378, 3);
			m_btnCxnStatus.Name = "m_btnCxnStatus";
			m_btnCxnStatus.Size = new Size(104, 23);
			m_btnCxnStatus.TabIndex = 4;
			m_btnCxnStatus.Text = "Connection Status";
			m_btnCxnStatus.UseVisualStyleBackColor = false;
			m_btnCxnStatus.MouseLeave += new EventHandler(m_btnCxnStatus_MouseLeave);
			m_btnCxnStatus.MouseEnter += new EventHandler(m_btnCxnStatus_MouseEnter);
			// 
			// MainWnd
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(954, 746);
			Controls.Add(m_btnCxnStatus);
			Controls.Add(m_tabPages);
			Controls.Add(m_btnExit);
			Controls.Add(m_btnNewSearch);
			Controls.Add(m_btnNewProfile);
			Name = "MainWnd";
			ShowIcon = false;
			Text = "Main Window";
			FormClosed += new FormClosedEventHandler(MainWnd_FormClosed);
			Load += new EventHandler(MainWnd_Load);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion Designer Code

		private Button m_btnNewProfile;
		private Button m_btnNewSearch;
		private Button m_btnExit;
		private TabControl m_tabPages;
		private Button m_btnCxnStatus;
	}
}
