/*
 * Hosts one tab per alert or search page, all sharing one session. Load opens a tab for each alert
 * the manager already holds, and the New Profile and New Search buttons add fresh pages; each
 * page's MustClose leads to OnTabPageClose. Connection-status events are marshalled to the UI
 * thread and recolor the status button, whose hover text shows the latest message. Closing the
 * form unsubscribes, shuts every page down, stops the session and exits the application.
 */
using DorraNo.IxlaNex.API.News;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NDPowerUI = DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleTabs
{
	public partial class MainWnd : Form
	{
		private IxlaNexSession m_IxlaNex;
		/// <summary>
		/// Latest connection message, shown as the status button's text only while the mouse is
		/// over it.
		/// </summary>
		private String m_CxnMessage = "Connection Status";
		public MainWnd(IxlaNexSession session)
		{
			InitializeComponent();
			m_IxlaNex = session;
			m_IxlaNex.ConnectionStatusChanged += OnConnectionStatusChanged;
			Text = Text + " - version:" + Application.ProductVersion;
		}

		private void MainWnd_Load(object sender, EventArgs e)
		{
			IAlertMgr AlertMgr = m_IxlaNex.GetAlertMgr();
			foreach (IAlert Alert in AlertMgr.GetAlertObjects())
			{
				NDPowerUI.ClosableAlertPage AlertPage = new NDPowerUI.ClosableAlertPage();
				AlertPage.Dock = DockStyle.Fill;
				AlertPage.Start(m_IxlaNex, Alert);
				AlertPage.MustClose += OnTabPageClose;
				TabPage TheTabPage = new TabPage();
				TheTabPage.Text = AlertPage.ToString();
				TheTabPage.Controls.Add(AlertPage);
				m_tabPages.TabPages.Add(TheTabPage);
				m_tabPages.SelectedTab = TheTabPage;
				// Only pages built from existing alerts get StartDraining here; pages from New
				// Profile are only started.
				AlertPage.StartDraining();
			}
		}
		private void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
		{
			// Defers to OnCxnStatusChanged on the UI thread, passing this form as sender and the
			// original args.
			BeginInvoke(new EventHandler<ConnectionStatusChangedEventArgs>(OnCxnStatusChanged), new object[] { this, e });
		}

		private void OnCxnStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
		{
			// StoppedException is tested first because it is also a non-null error; reversing the
			// branches would show a terminated session as a retryable interruption in yellow.
			if (e.Error is StoppedException)
			{
				m_btnCxnStatus.BackColor = Color.Red;
				m_CxnMessage = "Your session has been terminated: " + e.Error.Message;
			}
			else if (e.Error != null)
			{
				m_btnCxnStatus.BackColor = Color.Yellow;
				m_CxnMessage = "Your connection has been interrupted, will retry... :" + e.Error.Message;
			}
			else
			{
				m_btnCxnStatus.BackColor = Color.LimeGreen;
				m_CxnMessage = "Connection Status";
			}
		}
		private void m_btnNewProfile_Click(object sender, EventArgs e)
		{
			// With no alerts left, a message naming TotalAllowed is shown and no tab is added.
			if (!m_IxlaNex.GetAlertMgr().AnyAvailable)
			{
				NDPowerUI.MessageBoxWnd.Show("Error", String.Format("You have used up {0} alerts.", m_IxlaNex.GetAlertMgr().TotalAllowed));
				return;
			}
			NDPowerUI.ClosableAlertPage AlertPage = new NDPowerUI.ClosableAlertPage();
			AlertPage.Dock = DockStyle.Fill;
			AlertPage.Start(m_IxlaNex);
			AlertPage.MustClose += OnTabPageClose;
			TabPage TheTabPage = new TabPage();
			TheTabPage.Text = AlertPage.ToString();
			TheTabPage.Controls.Add(AlertPage);
			m_tabPages.TabPages.Add(TheTabPage);
			m_tabPages.SelectedTab = TheTabPage;
		}

		private void m_btnNewSearch_Click(object sender, EventArgs e)
		{
			NDPowerUI.ClosableSearchPage SearchPage = new NDPowerUI.ClosableSearchPage();
			SearchPage.Dock = DockStyle.Fill;
			SearchPage.Start(m_IxlaNex);
			SearchPage.MustClose += OnTabPageClose;
			TabPage TheTabPage = new TabPage();
			TheTabPage.Text = SearchPage.ToString();
			TheTabPage.Controls.Add(SearchPage);
			m_tabPages.TabPages.Add(TheTabPage);
			m_tabPages.SelectedTab = TheTabPage;
		}

		private void OnTabPageClose(object sender, EventArgs e)
		{
			NDPowerUI.IStartable Startee = sender as NDPowerUI.IStartable;
			// Passes true when a single tab closes, while form closing passes false for each page.
			Startee.Shutdown(true);
			// The sender sits directly inside the TabPage it was added to, so its Parent is the
			// tab to remove; the removed tab and its page are disposed.
			TabPage closed = (sender as Control).Parent as TabPage;
			m_tabPages.TabPages.Remove(closed);
			closed.Dispose();
		}

		private void m_btnCxnStatus_MouseEnter(object sender, EventArgs e)
		{
			m_btnCxnStatus.Text = m_CxnMessage;
		}

		private void m_btnCxnStatus_MouseLeave(object sender, EventArgs e)
		{
			m_btnCxnStatus.Text = "Connection Status";
		}

		private void m_btnExit_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void MainWnd_FormClosed(object sender, FormClosedEventArgs e)
		{
			m_IxlaNex.ConnectionStatusChanged -= OnConnectionStatusChanged;
			foreach (TabPage TheTabPage in m_tabPages.TabPages)
			{
				// Relies on each page being the first control of its tab, as every add path
				// arranges.
				NDPowerUI.IStartable Startable = TheTabPage.Controls[0] as NDPowerUI.IStartable;
				Startable.Shutdown(false);
			}
			// Cleared after the loop rather than removed inside it, since changing TabPages while
			// enumerating it would break the foreach.
			m_tabPages.TabPages.Clear();
			m_IxlaNex.Stop();
			Application.Exit();
		}
	}
}
