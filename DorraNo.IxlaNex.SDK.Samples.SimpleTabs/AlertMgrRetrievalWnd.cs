/*
 * Waits for the session's alert manager to finish retrieving alerts, then hands the same session
 * to a new MainWnd and closes. Load subscribes to connection status and starts the async
 * retrieval. A successful retrieval or an error-free status change opens MainWnd, while an error
 * shows its message in the status label. Handlers are removed before leaving, and Exit stops the
 * session and quits the application.
 */
using DorraNo.IxlaNex.API.News;
using System;
using System.Windows.Forms;
using NDPowerUI = DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleTabs
{
    partial class AlertMgrRetrievalWnd : Form
    {
        private IxlaNexSession m_IxlaNex;
		public AlertMgrRetrievalWnd(IxlaNexSession session)
        {
            InitializeComponent();
			m_IxlaNex = session;
        }

        private void m_btnExit_Click(object sender, EventArgs e)
        {
			Close(true);
		}

		/// <summary>
		/// Unlike the parameterless Close used after success, this one also stops the session and
		/// exits, since no MainWnd will take the session over.
		/// </summary>
		private void Close(bool exitclicked)
		{
			m_IxlaNex.ConnectionStatusChanged -= OnConnectionStatusChanged;
			m_IxlaNex.Stop();
			m_IxlaNex = null;
			base.Close();
			Application.Exit();
		}

		private void AlertMgrRetrievalWnd_Load(object sender, EventArgs e)
		{
			m_IxlaNex.ConnectionStatusChanged += OnConnectionStatusChanged;
			IAlertMgr mgr = m_IxlaNex.GetAlertMgr();
			mgr.Completed += new EventHandler<AlertMgrRetrievalCompletedEventArgs>(OnAlertMgrRetrievalCompleted);
			mgr.RetrieveAsync(null);
		}

		private void OnAlertMgrRetrievalCompleted(object sender, AlertMgrRetrievalCompletedEventArgs e)
		{
			IAlertMgr alertMgr = m_IxlaNex.GetAlertMgr();
			alertMgr.Completed -= new EventHandler<AlertMgrRetrievalCompletedEventArgs>(OnAlertMgrRetrievalCompleted);
			m_IxlaNex.ConnectionStatusChanged -= OnConnectionStatusChanged;
			if (e.Error != null)
			{
				// Controls are touched only through BeginInvoke so the update runs on the form's
				// UI thread.
				this.BeginInvoke(new EventHandler(delegate (object s, EventArgs ea)
				{
					m_txtLoginStatus.Text = e.Error.Message;
				}), this, EventArgs.Empty);
			}
			else
			{
				this.BeginInvoke(new EventHandler(delegate (object s, EventArgs ea)
				{
					MainWnd mwnd = new MainWnd(m_IxlaNex);
					mwnd.Show();
					this.Close();
				}), this, EventArgs.Empty);
			}
		}

		private void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
		{
			if (e.Error == null)
			{
				this.BeginInvoke(new EventHandler(delegate (object s, EventArgs ea)
				{
					m_IxlaNex.ConnectionStatusChanged -= OnConnectionStatusChanged;
					MainWnd mwnd = new MainWnd(m_IxlaNex);
					mwnd.Show();
					this.Close();
				}), this, EventArgs.Empty);
			}
			else
			{
				// Set before the handler returns, not inside the deferred delegate, so the event
				// args already carry it when the raiser reads them back.
				e.CancelRetry = true;
				this.BeginInvoke(new EventHandler(delegate (object s, EventArgs ea)
				{
					m_txtLoginStatus.Text = e.Error.Message;
				}), this, EventArgs.Empty);
			}
		}
	}
}
