/*
 * Hosts one news alert for a session. Start binds the control to a given or newly created alert
 * and to a story reader. The Load event copies the alert's settings into the controls, and the
 * start, update and draining paths write them back through SaveData before calling the alert.
 * Alert and reader events are posted to the UI thread and fill the headline view, whose story
 * requests feed the reader. Start must run before Load, since LoadData reads m_Alert.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	using System;
	using System.Windows.Forms;

	using DorraNo.IxlaNex.API.News;

	public partial class AlertPage : UserControl, IStartable {

		private IxlaNexSession m_IxlaNex;
		private IAlert m_Alert;
		private IStoryRead m_StoryRead;

		/// <summary>
		/// Tries Alert0, Alert1 and so on, and returns the first name the alert manager reports as
		/// unused; with Alert0 and Alert1 taken it returns Alert2. It is computed on every Start,
		/// even when an alert is passed in.
		/// </summary>
		private string AvailableAlertName {
			get {
				int i = 0;
				string name;
				do {
					name = string.Format("Alert{0}", i++);
				} while (m_IxlaNex.GetAlertMgr().UIDInUse(name));
				return name;
			}
		}

		public AlertPage() {
			InitializeComponent();
		}

		public void Start(IxlaNexSession session) {
			Start(session, null);
		}
		public void Start(IxlaNexSession session,IAlert alert) {
			m_IxlaNex = session;
			m_Alert = alert;

			string alertName = AvailableAlertName;

			// With no alert given, the free name is looked up first, and an alert is created under
			// it only when that lookup returns null.
			if (null == m_Alert) {
				m_Alert = m_IxlaNex.GetAlertMgr().GetAlertObjectByUID(alertName);
				if (null == m_Alert) {
					m_Alert = m_IxlaNex.GetAlertMgr().CreateAlertObject(alertName);									
				}
			}
			m_Alert.AlertReady += OnAlertReady;

			m_StoryRead = m_IxlaNex.CreateStoryRead();
			m_StoryRead.Completed += OnStoryReadCompleted;
			m_HLContext.ReadStoryEvent += OnReadStoryEvent;
		}

		public void StartDraining() {
			m_HLContext.ClearHeadlines();

			SaveData();
			m_Alert.StartStreamingAsync(null);
		}

		void OnAlertReady(object sender, AlertEventArgs e) {
			if (null != e.Error) {
				EventHandler err = (s, er) => {
					MessageBoxWnd.Show("Error", String.Format("{0} error: {1}", e.UID, e.Error.Message));
				};
				// BeginInvoke queues the message onto the control's UI thread, so the event may be
				// raised from any thread; the return keeps an errored event from adding headlines.
				BeginInvoke(err, this, EventArgs.Empty);
				return;
			}
			EventHandler act = (s, er) => {
				m_HLContext.AddNewHeadlines(e.Headlines);
			};
			BeginInvoke(act, this, EventArgs.Empty);
		}

		void OnStoryReadCompleted(object sender, StoryReadCompletedEventArgs e) {
			if (null != e.Error) {
				EventHandler err = (s, er) => {
					MessageBoxWnd.Show("Error", "Story Read Error: " + e.Error.Message);
				};
				BeginInvoke(err, this, EventArgs.Empty);
				return;
			}
			EventHandler act = (s, er) => {
				m_HLContext.StoryText = e.Content;
			};
			BeginInvoke(act, this, EventArgs.Empty);
		}

		void OnUpdateCompleted(object sender, UpdateCompletedEventArgs e) {
			m_Alert.UpdateCompleted -= OnUpdateCompleted;
		}

		public void Shutdown(bool shuttingdown) {
			m_Alert.AlertReady -= OnAlertReady;
			// Only a streaming alert is stopped, and it is deleted only when shuttingdown is true.
			// Afterwards m_Alert and m_StoryRead are null, so Start must run again before any
			// other member, ToString included, is used.
			if (AlertState.Streaming == m_Alert.State) {
				m_Alert.StopStreaming();
			}
			if (shuttingdown) {
				m_Alert.DeleteAsync(null);
			}
			m_Alert = null;

			m_HLContext.ReadStoryEvent -= OnReadStoryEvent;
			m_StoryRead.Completed -= OnStoryReadCompleted;
			m_StoryRead.Dispose();
			m_StoryRead = null;
		}

		override public string ToString() {
			return m_Alert.UID;
		}

		private void OnReadStoryEvent(string rid, string format, bool showchained) {
			// A request made while a read is still running is dropped, not queued.
			if (m_StoryRead.Busy)
				return;
			m_StoryRead.ResourceID = rid;
			m_StoryRead.StyleSheet = format;
			m_StoryRead.ShowChain = showchained;

			m_StoryRead.StartReadAsync(null);
		}

		private void ProfilePage_Load(object sender, EventArgs e) {
			LoadData();
		}

		void LoadData() {
			m_txtFilterString.Text = m_Alert.FilterString;
			m_chkBackFills.Checked = m_Alert.BackFillEnabled;
			m_chkShowAll.Checked = m_Alert.ShowAll;

			if (MetaDataType.None == m_Alert.MetaData)
				m_rdMetaDataNone.Checked = true;
			else if (MetaDataType.TickerOnly == m_Alert.MetaData)
				m_rdMetaDataTickerOnly.Checked = true;
			else if (MetaDataType.CodesOnly == m_Alert.MetaData)
				m_rdMetaDataCodesOnly.Checked = true;
			else if (MetaDataType.TickersAndCodes == m_Alert.MetaData)
				m_rdMetaDataTickerCodes.Checked = true;

			// Flipping the box first makes CheckedChanged fire at least once, so the trackbar's
			// Enabled state follows the final Checked value even when that value equals the old
			// one.
			m_chkEnableRelevance.Checked = !m_chkEnableRelevance.Checked;

			// A negative relevance means relevance is off. A value from 0 up goes to the trackbar,
			// whose range the designer sets to 0 through 9.
			if (m_Alert.Relevance >= 0) {
				m_nRelevance.Value = m_Alert.Relevance;
				m_chkEnableRelevance.Checked = true;
			}
			else {
				m_chkEnableRelevance.Checked = false;
			}

		}

		void SaveData() {
			m_Alert.FilterString = m_txtFilterString.Text.Trim();
			m_Alert.BackFillEnabled = m_chkBackFills.Checked;
			m_Alert.ShowAll = m_chkShowAll.Checked;

			// The radio buttons share one group box, so at most one branch applies; with none
			// checked, MetaData keeps its value.
			if (m_rdMetaDataNone.Checked)
				m_Alert.MetaData = MetaDataType.None;
			else if (m_rdMetaDataTickerOnly.Checked)
				m_Alert.MetaData = MetaDataType.TickerOnly;
			else if (m_rdMetaDataCodesOnly.Checked)
				m_Alert.MetaData = MetaDataType.CodesOnly;
			else if (m_rdMetaDataTickerCodes.Checked)
				m_Alert.MetaData = MetaDataType.TickersAndCodes;

			if (m_chkEnableRelevance.Checked)
				m_Alert.Relevance = m_nRelevance.Value;
			else
				m_Alert.Relevance = -1;
		}

		private void m_btnStartStreaming_Click(object sender, EventArgs e) {
			m_HLContext.ClearHeadlines();

			SaveData();
			m_Alert.StartStreamingAsync(null);
		}

		private void m_btnStopStreaming_Click(object sender, EventArgs e) {
			m_Alert.StopStreaming();
		}

		private void m_btnUpdate_Click(object sender, EventArgs e) {
			m_HLContext.ClearHeadlines();

			SaveData();
			m_Alert.UpdateAsync(null);
		}
		
		private void m_btnClose_Click(object sender, EventArgs e) {
			OnCloseClick();
		}
		
		protected virtual void OnCloseClick() {
		}

		private void m_btnSelectWires_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			using (WiresSelectionWnd window = new WiresSelectionWnd(m_IxlaNex.AccountInfo.EntitledWires)) {
				// The Include flag decides whether the alert's codes seed the dialog's included
				// list or its excluded list.
				if (m_Alert.Include)
					window.IncludedWireCodes = m_Alert.WireCodes;
				else
					window.ExcludedWireCodes = m_Alert.WireCodes;

				if (DialogResult.OK != window.ShowDialog())
					return;

				if (window.AllWiresIncluded) {
					m_Alert.ExcludeWireCodes("");
					return;
				}

				string inc = window.IncludedWireCodes;
				string exc = window.ExcludedWireCodes;

				// The shorter of the two lists is sent. An included list of 40 characters against
				// an excluded one of 12 sends the exclusion; equal lengths send the inclusion.
				if (inc.Length > exc.Length) {
					m_Alert.ExcludeWireCodes(exc);
					return;
				}

				m_Alert.IncludeWireCodes(inc);
			}
		}

		private void m_chkEnableRelevance_CheckedChanged(object sender, EventArgs e) {
			m_nRelevance.Enabled = m_chkEnableRelevance.Checked;
		}
	}
}
