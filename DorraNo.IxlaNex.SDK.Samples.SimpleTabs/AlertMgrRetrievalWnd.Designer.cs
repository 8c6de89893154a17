using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleTabs
{
	partial class AlertMgrRetrievalWnd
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
			label1 = new Label();
			m_txtLoginStatus = new Label();
			m_btnExit = new Button();
			SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new Point(8, 9);
			label1.Name = "label1";
			label1.Size = new Size(40, 13);
			label1.TabIndex = 0;
			label1.Text = "Status:";
			// 
			// m_txtLoginStatus
			// 
			m_txtLoginStatus.Location = new Point(8, 33);
			m_txtLoginStatus.Name = "m_txtLoginStatus";
			m_txtLoginStatus.Size = new Size(367, 123);
			m_txtLoginStatus.TabIndex = 1;
			m_txtLoginStatus.Text = "Retrieving alerts definition from server.";
			// 
			// m_btnExit
			// 
			m_btnExit.Location = new Point(166, 169);
			m_btnExit.Name = "m_btnExit";
			m_btnExit.Size = new Size(75, 23);
			m_btnExit.TabIndex = 2;
			m_btnExit.Text = "Exit";
			m_btnExit.UseVisualStyleBackColor = true;
			m_btnExit.Click += new EventHandler(m_btnExit_Click);
			// 
			// AlertMgrRetrievalWnd
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(387, 204);
			ControlBox = false;
			Controls.Add(m_btnExit);
			Controls.Add(m_txtLoginStatus);
			Controls.Add(label1);
			Name = "AlertMgrRetrievalWnd";
			ShowIcon = false;
			Text = "Retrieving Alerts";
			Load += new EventHandler(AlertMgrRetrievalWnd_Load);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion Designer Code

		private Label label1;
		private Label m_txtLoginStatus;
		private Button m_btnExit;
	}
}
