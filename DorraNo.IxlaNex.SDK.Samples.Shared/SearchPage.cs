/*
 * A Windows Forms control that edits the settings of one historical news search, runs it page by
 * page, and shows the returned headlines and any story the user opens. Start must run before the
 * control's Load event, because LoadData reads from the search object that Start creates. Shutdown
 * unhooks and disposes both request objects. Search and story results come back through Completed
 * events and are posted to the control's thread with BeginInvoke before any control is touched.
 * SaveData copies the controls into the search before each new search, and ClosableSearchPage
 * turns the Close button into a MustClose event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
	/// <summary>
	/// User control that runs historical searches and shows the
	/// resulting headlines and stories.
	/// </summary>
	public class SearchPage : UserControl, IStartable
	{
		/// <summary>
		/// Static counter shared by every page, used to name searches. It starts at 1 and is
		/// post-incremented in Start, so pages started in turn get Search1, Search2 and so on.
		/// </summary>
		private static int  m_SearchPageCount = 1;
        private IxlaNexSession m_IxlaNex;
        private IHistoricalSearch m_Search;
        private IStoryRead m_StoryRead;

        private IContainer components;
        private Label label1;
        private TextBox m_txtFilterString;
        private LinkLabel m_btnSelectWires;
        private Button m_btnSearch;
        private Button m_btnNextPage;
        private Button m_btnClose;
        private GroupBox groupBox1;
        private RadioButton m_rdMetaDataTickerCodes;
        private RadioButton m_rdMetaDataCodesOnly;
        private RadioButton m_rdMetaDataTickerOnly;
        private RadioButton m_rdMetaDataNone;
        private HeadlineContext m_HLContext;
        private Label label2;
        private TextBox m_txtLimit;
        private CheckBox m_chkSuppressHLOnlyStories;
        private GroupBox groupBox2;
        private RadioButton m_rdRange;
        private RadioButton m_rdBefore;
        private RadioButton m_rdSince;
        private RadioButton m_rdAllHistory;
        private DateTimePicker m_dtTo;
        private DateTimePicker m_dtFrom;
        private Label label4;
        private Label label3;
        private DateTimePicker m_dtBefore;
        private DateTimePicker m_dtSince;
        private CheckBox m_chkEnableRelevance;
        private TrackBar m_nRelevance;

        public SearchPage()
        {
            InitializeComponent();
        }
  
		#region IStartable
		/// <summary>
		/// Starts any IxlaNex calls and initializes
		/// any defaults.
		/// </summary>
        /// <param name="session">IxlaNexSession used in all IxlaNex calls.</param>
        public void Start(IxlaNexSession session)
		{
			m_IxlaNex = session;

            m_Search = m_IxlaNex.CreateHistoricalSearch();
            m_Search.Completed += OnSearchCompleted;
            // The same name is what ToString returns.
            m_Search.Name = string.Format("Search{0}",m_SearchPageCount++);

            m_StoryRead = m_IxlaNex.CreateStoryRead();
            m_StoryRead.Completed += OnStoryReadCompleted;

            // Story requests from the headline view go through OnReadStoryEvent, which reuses the
            // single m_StoryRead object.
            m_HLContext.ReadStoryEvent += OnReadStoryEvent;
        }
        #region IxlaNex Response Handlers
        private void OnStoryReadCompleted(object sender, StoryReadCompletedEventArgs e)
        {
            // On error the message is shown and the method returns, so the story text already on
            // display is left unchanged.
            if (e.Error != null)
            {
                BeginInvoke(new EventHandler(delegate(object s, EventArgs er) {
                    MessageBoxWnd.Show("Story read error", "Story read error: " + e.Error.Message);
                }), this, EventArgs.Empty);
                return;
            }

            BeginInvoke(new EventHandler(delegate(object s, EventArgs er)
            {
                m_HLContext.StoryText = e.Content;
            }), this, EventArgs.Empty);
        }

        private void OnSearchCompleted(object sender, HistoricalSearchCompletedEventArgs e)
		{
			// Both branches re-enable the buttons. Without this, they would stay disabled after
			// m_btnSearch_Click or m_btnNextPage_Click turned them off.
			if (e.Error != null)
			{
				BeginInvoke(new EventHandler(delegate(object s, EventArgs er) {
                    MessageBoxWnd.Show("Search error", "Search error: " + e.Error.Message);

                    m_btnSearch.Enabled = true;
                    // Next Page is only enabled when the search reports another page.
                    m_btnNextPage.Enabled = m_Search.IsNextPageAvailable;
				}), this, EventArgs.Empty);
                return;
			}

			BeginInvoke(new EventHandler(delegate(object s, EventArgs er)
			{
                // Headlines are appended; the list is cleared only by a new search, so results
                // from Next Page accumulate under the earlier ones.
                m_HLContext.AddOldHeadlines(e.Headlines);

                m_btnSearch.Enabled = true;
                m_btnNextPage.Enabled = m_Search.IsNextPageAvailable;
			}), this, EventArgs.Empty);
		}
		#endregion
		/// <summary>
        /// Shuts down any IxlaNex calls and disposes any instanced objects
		/// </summary>
        /// <param name="shuttingdown">true if application exiting, false if 
        /// profile is being recycled.</param>
		public void Shutdown(bool shuttingdown)
		{
            // Handlers are removed before each object is disposed. The fields are then null, so
            // LoadData, the search buttons or ToString would throw if called after this.
            m_Search.Completed -= OnSearchCompleted;
            m_Search.Dispose();
            m_Search = null;

            m_HLContext.ReadStoryEvent -= OnReadStoryEvent;
            m_StoryRead.Completed -= OnStoryReadCompleted;
            m_StoryRead.Dispose();
            m_StoryRead = null;
		}
		#endregion

        #region Event Handlers
        private void OnReadStoryEvent(string rid, string format, bool showchained)
        {
            // Only one story read runs at a time; a request made while one is busy is dropped, not
            // queued.
            if (m_StoryRead.Busy) { return; }

            m_StoryRead.ResourceID = rid;
            m_StoryRead.StyleSheet = format;
            m_StoryRead.ShowChain = showchained;

            m_StoryRead.StartReadAsync(null);
        }
        #endregion

		/// <summary>
		/// Load must follow Start, or m_Search is still null here.
		/// </summary>
		private void ProfilePage_Load(object sender, EventArgs e)
		{
			LoadData();
		}

		/// <summary>
		/// Mirrors SaveData: each search setting is copied into its control.
		/// </summary>
		private void LoadData()
		{
			// setup the filter
            m_txtFilterString.Text = m_Search.FilterString;

			// setup the suppress hls checkbox
            m_chkSuppressHLOnlyStories.Checked = m_Search.SuppressHLineOnly;

			// setup the headline limit
            m_txtLimit.Text = m_Search.HeadlineLimit.ToString();

			// setup the metadata
            if (m_Search.MetaData == MetaDataType.None)
            {
                m_rdMetaDataNone.Checked = true;
            }
            else if (m_Search.MetaData == MetaDataType.TickerOnly)
            {
                m_rdMetaDataTickerOnly.Checked = true;
            }
            else if (m_Search.MetaData == MetaDataType.CodesOnly)
            {
                m_rdMetaDataCodesOnly.Checked = true;
            }
            else if (m_Search.MetaData == MetaDataType.TickersAndCodes)
            {
                m_rdMetaDataTickerCodes.Checked = true;
            }

            // setup the relevance data
            m_chkEnableRelevance.Checked = !m_chkEnableRelevance.Checked; // force change
            // The toggle above makes sure the assignment below really changes Checked, so
            // CheckedChanged fires and m_nRelevance.Enabled is synced. A negative Relevance means
            // off, matching the -1 SaveData writes.
            if (m_Search.Relevance >= 0)
            {
                // The value must lie in the trackbar's 0 to 9 range, or the Value setter throws.
                m_nRelevance.Value = m_Search.Relevance;
                m_chkEnableRelevance.Checked = true;
            }
            else
            {
                m_chkEnableRelevance.Checked = false;
            }

			// setup the time range
            if (m_Search.IsSince)
            {
                // The flags are tested in order Since, Before, Range; if none is set, All History
                // is chosen.
                m_rdSince.Checked = true;
                m_dtSince.Value = m_Search.Since;
            }
            else if (m_Search.IsBefore)
            {
                m_rdBefore.Checked = true;
                m_dtBefore.Value = m_Search.Before;
            }
            else if (m_Search.IsInRange)
            {
                m_rdRange.Checked = true;

                DateTime start, end;
                m_Search.GetRange(out start, out end);
                m_dtFrom.Value = start;
                m_dtTo.Value = end;
            }
            else
            {
                m_rdAllHistory.Checked = true;
            }
		}

		/// <summary>
		/// Called only after ValidateInput has accepted the limit text, so the UInt16.Parse below
		/// cannot fail on that field.
		/// </summary>
		private void SaveData() 
		{
			// save the filter
            m_Search.FilterString = m_txtFilterString.Text.Trim();

			// save the suppress hls checkbox
            m_Search.SuppressHLineOnly = m_chkSuppressHLOnlyStories.Checked;

			// save the headline limit
            m_Search.HeadlineLimit = UInt16.Parse(m_txtLimit.Text.Trim());

			// save the metadata 
            if (m_rdMetaDataNone.Checked)
            {
                m_Search.MetaData = MetaDataType.None;
            }
            else if (m_rdMetaDataTickerOnly.Checked)
            {
                m_Search.MetaData = MetaDataType.TickerOnly;
            }
            else if (m_rdMetaDataCodesOnly.Checked)
            {
                m_Search.MetaData = MetaDataType.CodesOnly;
            }
            else if (m_rdMetaDataTickerCodes.Checked)
            {
                m_Search.MetaData = MetaDataType.TickersAndCodes;
            }
            
            // save the relevance data
            if (m_chkEnableRelevance.Checked)
            {
                m_Search.Relevance = m_nRelevance.Value;
            }
            else
            {
                // -1 marks relevance as off and is read back by LoadData's >= 0 test.
                m_Search.Relevance = -1;
            }

			// save the time range
            if (m_rdAllHistory.Checked)
            {
                m_Search.ResetToAllHistory();
            }
            else if (m_rdSince.Checked)
            {
                m_Search.Since = m_dtSince.Value;
            }
            else if (m_rdBefore.Checked)
            {
                m_Search.Before = m_dtBefore.Value;
            }
            else
            {
                // Range is the fallback when no other time radio button is checked.
                DateTime start = m_dtFrom.Value;
                DateTime end = m_dtTo.Value;

                // Reversed bounds are swapped. For example, From 14:00 and To 09:00 become a range
                // from 09:00 to 14:00.
                if (start.CompareTo(end) > 0)
                {
                    DateTime temp = start;
                    start = end;
                    end = temp;
                }

                m_Search.Range(start, end);
            }
		}

        #region UI Event Handlers
        private void m_btnClose_Click(object sender, EventArgs e)
        {
            OnCloseClick();
        }

        /// <summary>
        /// Hook for the Close button; it does nothing in this class and is overridden by
        /// ClosableSearchPage.
        /// </summary>
        protected virtual void OnCloseClick() {}

        private void m_rdSince_CheckedChanged(object sender, EventArgs e)
		{
			m_dtSince.Enabled = m_rdSince.Checked;
		}

		private void m_rdBefore_CheckedChanged(object sender, EventArgs e)
		{
			m_dtBefore.Enabled = m_rdBefore.Checked;
		}

		private void m_rdRange_CheckedChanged(object sender, EventArgs e)
		{
			m_dtFrom.Enabled = m_dtTo.Enabled = m_rdRange.Checked;
		}

		private void m_btnSearch_Click(object sender, EventArgs e)
		{
            // Only the headline limit is validated; the filter text and dates pass through as they
            // are.
            if (!ValidateInput())
            {
                MessageBoxWnd.Show("Error", "Headline limit must be an integer.");
                return;
            }

            SaveData();
            m_Search.StartAsync(null);

            // The completion handler is posted with BeginInvoke, so this clear runs before any new
            // headlines are added.
            m_HLContext.ClearHeadlines();

            // Both buttons stay disabled until OnSearchCompleted re-enables them.
            m_btnSearch.Enabled = false;
            m_btnNextPage.Enabled = false;
		}

		private void m_btnNextPage_Click(object sender, EventArgs e)
		{
            // SaveData is not called here, so control edits made since the last Search are not
            // copied into m_Search before this request.
            m_Search.StartNextPageAsync(null);
            m_btnSearch.Enabled = false;
            m_btnNextPage.Enabled = false;
		}

        private bool ValidateInput()
        {
            ushort parsedvalue;

            // Accepts whole numbers from 0 to 65535 after trimming; the default text is 64.
            if(!ushort.TryParse(m_txtLimit.Text.Trim(), out parsedvalue)) { return false; }

            return true;
        }

		private void m_btnSelectWires_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The dialog lists the account's entitled wires and is disposed when the using block
			// ends.
			using (WiresSelectionWnd wnd = new WiresSelectionWnd(m_IxlaNex.AccountInfo.EntitledWires))
			{
                // Include tells whether WireCodes is an include list or an exclude list, so the
                // dialog is seeded on the matching side.
                if (m_Search.Include)
                {
                    wnd.IncludedWireCodes = m_Search.WireCodes;
                }
                else
                {
                    wnd.ExcludedWireCodes = m_Search.WireCodes;
                }

				if (wnd.ShowDialog() == DialogResult.OK)
				{
                    if (wnd.AllWiresIncluded)
                    {
                        // Excluding an empty list means that no wire is filtered out.
                        m_Search.ExcludeWireCodes("");
                    }
                    else
                    {
                        string include = wnd.IncludedWireCodes;
                        string exclude = wnd.ExcludedWireCodes;

                        // The shorter string is sent. For example, include "A,B,C" against exclude
                        // "D" sends the exclude list; on a tie the include list is sent.
                        if (include.Length > exclude.Length)
                        {
                            m_Search.ExcludeWireCodes(exclude);
                        }
                        else
                        {
                            m_Search.IncludeWireCodes(include);
                        }
                    }
				}
			}
		}
        #endregion

        /// <summary>
        /// The tab or list text is the search name; this throws after Shutdown because m_Search is
        /// null.
        /// </summary>
        public override string ToString()
        {
            return m_Search.Name;
        }

        private void m_chkEnableRelevance_CheckedChanged(object sender, EventArgs e)
        {
            m_nRelevance.Enabled = m_chkEnableRelevance.Checked;
        }

        private void m_txtFilterString_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter in the filter box runs the same validation and search as the Search
                // button.
                m_btnSearch.PerformClick();
            }
        }

        /// <summary>
        /// Only the designer's components are disposed here; the search and story objects are
        /// released in Shutdown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer setup. Defaults are a limit of 64, All History and MetaData None checked, date
        /// pickers disabled, and the relevance trackbar disabled with a 0 to 9 range.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.m_txtFilterString = new TextBox();
            this.m_btnSelectWires = new LinkLabel();
            this.m_btnSearch = new Button();
            this.m_btnNextPage = new Button();
            this.m_btnClose = new Button();
            this.groupBox1 = new GroupBox();
            this.m_rdMetaDataTickerCodes = new RadioButton();
            this.m_rdMetaDataCodesOnly = new RadioButton();
            this.m_rdMetaDataTickerOnly = new RadioButton();
            this.m_rdMetaDataNone = new RadioButton();
            this.label2 = new Label();
            this.m_txtLimit = new TextBox();
            this.m_chkSuppressHLOnlyStories = new CheckBox();
            this.groupBox2 = new GroupBox();
            this.m_dtTo = new DateTimePicker();
            this.m_dtFrom = new DateTimePicker();
            this.label4 = new Label();
            this.label3 = new Label();
            this.m_dtBefore = new DateTimePicker();
            this.m_dtSince = new DateTimePicker();
            this.m_rdRange = new RadioButton();
            this.m_rdBefore = new RadioButton();
            this.m_rdSince = new RadioButton();
            this.m_rdAllHistory = new RadioButton();
            this.m_HLContext = new HeadlineContext();
            this.m_chkEnableRelevance = new CheckBox();
            this.m_nRelevance = new TrackBar();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((ISupportInitialize)(this.m_nRelevance)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(4, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(32, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Filter:";
            // 
            // m_txtFilterString
            // 
            this.m_txtFilterString.Font = new Font("Arial Unicode MS", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_txtFilterString.Location = new Point(42, 9);
            this.m_txtFilterString.Name = "m_txtFilterString";
            this.m_txtFilterString.Size = new Size(604, 28);
            this.m_txtFilterString.TabIndex = 2;
            this.m_txtFilterString.KeyUp += new KeyEventHandler(this.m_txtFilterString_KeyUp);
            // 
            // m_btnSelectWires
            // 
            this.m_btnSelectWires.AutoSize = true;
            this.m_btnSelectWires.Location = new Point(208, 100);
            this.m_btnSelectWires.Name = "m_btnSelectWires";
            this.m_btnSelectWires.Size = new Size(67, 13);
            this.m_btnSelectWires.TabIndex = 3;
            this.m_btnSelectWires.TabStop = true;
            this.m_btnSelectWires.Text = "Select Wires";
            this.m_btnSelectWires.LinkClicked += new LinkLabelLinkClickedEventHandler(this.m_btnSelectWires_LinkClicked);
            // 
            // m_btnSearch
            // 
            this.m_btnSearch.AutoSize = true;
            this.m_btnSearch.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_btnSearch.Location = new Point(667, 7);
            this.m_btnSearch.Name = "m_btnSearch";
            this.m_btnSearch.Size = new Size(51, 23);
            this.m_btnSearch.TabIndex = 4;
            this.m_btnSearch.Text = "Search";
            this.m_btnSearch.UseVisualStyleBackColor = true;
            this.m_btnSearch.Click += new EventHandler(this.m_btnSearch_Click);
            // 
            // m_btnNextPage
            // 
            this.m_btnNextPage.AutoSize = true;
            this.m_btnNextPage.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_btnNextPage.Location = new Point(743, 7);
            this.m_btnNextPage.Name = "m_btnNextPage";
            this.m_btnNextPage.Size = new Size(67, 23);
            this.m_btnNextPage.TabIndex = 5;
            this.m_btnNextPage.Text = "Next Page";
            this.m_btnNextPage.UseVisualStyleBackColor = true;
            this.m_btnNextPage.Click += new EventHandler(this.m_btnNextPage_Click);
            // 
            // m_btnClose
            // 
            this.m_btnClose.AutoSize = true;
            this.m_btnClose.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_btnClose.Location = new Point(862, 7);
            this.m_btnClose.Name = "m_btnClose";
            this.m_btnClose.Size = new Size(43, 23);
            this.m_btnClose.TabIndex = 6;
            this.m_btnClose.Text = "Close";
            this.m_btnClose.UseVisualStyleBackColor = true;
            this.m_btnClose.Click += new EventHandler(this.m_btnClose_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_rdMetaDataTickerCodes);
            this.groupBox1.Controls.Add(this.m_rdMetaDataCodesOnly);
            this.groupBox1.Controls.Add(this.m_rdMetaDataTickerOnly);
            this.groupBox1.Controls.Add(this.m_rdMetaDataNone);
            this.groupBox1.Location = new Point(549, 74);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(356, 41);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "MetaData:";
            // 
            // m_rdMetaDataTickerCodes
            // 
            this.m_rdMetaDataTickerCodes.AutoSize = true;
            this.m_rdMetaDataTickerCodes.Location = new Point(238, 19);
            this.m_rdMetaDataTickerCodes.Name = "m_rdMetaDataTickerCodes";
            this.m_rdMetaDataTickerCodes.Size = new Size(114, 17);
            this.m_rdMetaDataTickerCodes.TabIndex = 3;
            this.m_rdMetaDataTickerCodes.Text = "Tickers and Codes";
            this.m_rdMetaDataTickerCodes.UseVisualStyleBackColor = true;
            // 
            // m_rdMetaDataCodesOnly
            // 
            this.m_rdMetaDataCodesOnly.AutoSize = true;
            this.m_rdMetaDataCodesOnly.Location = new Point(153, 19);
            this.m_rdMetaDataCodesOnly.Name = "m_rdMetaDataCodesOnly";
            this.m_rdMetaDataCodesOnly.Size = new Size(79, 17);
            this.m_rdMetaDataCodesOnly.TabIndex = 2;
            this.m_rdMetaDataCodesOnly.Text = "Codes Only";
            this.m_rdMetaDataCodesOnly.UseVisualStyleBackColor = true;
            // 
            // m_rdMetaDataTickerOnly
            // 
            this.m_rdMetaDataTickerOnly.AutoSize = true;
            this.m_rdMetaDataTickerOnly.Location = new Point(63, 19);
            this.m_rdMetaDataTickerOnly.Name = "m_rdMetaDataTickerOnly";
            this.m_rdMetaDataTickerOnly.Size = new Size(84, 17);
            this.m_rdMetaDataTickerOnly.TabIndex = 1;
            this.m_rdMetaDataTickerOnly.Text = "Tickers Only";
            this.m_rdMetaDataTickerOnly.UseVisualStyleBackColor = true;
            // 
            // m_rdMetaDataNone
            // 
            this.m_rdMetaDataNone.AutoSize = true;
            this.m_rdMetaDataNone.Checked = true;
            this.m_rdMetaDataNone.Location = new Point(6, 19);
            this.m_rdMetaDataNone.Name = "m_rdMetaDataNone";
            this.m_rdMetaDataNone.Size = new Size(51, 17);
            this.m_rdMetaDataNone.TabIndex = 0;
            this.m_rdMetaDataNone.TabStop = true;
            this.m_rdMetaDataNone.Text = "None";
            this.m_rdMetaDataNone.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(4, 79);
            this.label2.Name = "label2";
            this.label2.Size = new Size(76, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Headline Limit:";
            // 
            // m_txtLimit
            // 
            this.m_txtLimit.Location = new Point(86, 76);
            this.m_txtLimit.Name = "m_txtLimit";
            this.m_txtLimit.Size = new Size(52, 20);
            this.m_txtLimit.TabIndex = 12;
            this.m_txtLimit.Text = "64";
            // 
            // m_chkSuppressHLOnlyStories
            // 
            this.m_chkSuppressHLOnlyStories.AutoSize = true;
            this.m_chkSuppressHLOnlyStories.Location = new Point(7, 99);
            this.m_chkSuppressHLOnlyStories.Name = "m_chkSuppressHLOnlyStories";
            this.m_chkSuppressHLOnlyStories.Size = new Size(174, 17);
            this.m_chkSuppressHLOnlyStories.TabIndex = 13;
            this.m_chkSuppressHLOnlyStories.Text = "Suppress Headline Only Stories";
            this.m_chkSuppressHLOnlyStories.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_dtTo);
            this.groupBox2.Controls.Add(this.m_dtFrom);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.m_dtBefore);
            this.groupBox2.Controls.Add(this.m_dtSince);
            this.groupBox2.Controls.Add(this.m_rdRange);
            this.groupBox2.Controls.Add(this.m_rdBefore);
            this.groupBox2.Controls.Add(this.m_rdSince);
            this.groupBox2.Controls.Add(this.m_rdAllHistory);
            this.groupBox2.Location = new Point(7, 32);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(898, 41);
            this.groupBox2.TabIndex = 10;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Time Periods:";
            // 
            // m_dtTo
            // 
            this.m_dtTo.CustomFormat = "\"yyyy-MM-dd HH:mm\"";
            this.m_dtTo.Enabled = false;
            this.m_dtTo.Format = DateTimePickerFormat.Custom;
            this.m_dtTo.Location = new Point(762, 16);
            this.m_dtTo.Name = "m_dtTo";
            this.m_dtTo.Size = new Size(130, 20);
            this.m_dtTo.TabIndex = 9;
            // 
            // m_dtFrom
            // 
            this.m_dtFrom.CustomFormat = "\"yyyy-MM-dd HH:mm\"";
            this.m_dtFrom.Enabled = false;
            this.m_dtFrom.Format = DateTimePickerFormat.Custom;
            this.m_dtFrom.Location = new Point(596, 17);
            this.m_dtFrom.Name = "m_dtFrom";
            this.m_dtFrom.Size = new Size(130, 20);
            this.m_dtFrom.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(733, 21);
            this.label4.Name = "label4";
            this.label4.Size = new Size(23, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "To:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(557, 21);
            this.label3.Name = "label3";
            this.label3.Size = new Size(33, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "From:";
            // 
            // m_dtBefore
            // 
            this.m_dtBefore.CustomFormat = "\"yyyy-MM-dd HH:mm\"";
            this.m_dtBefore.Enabled = false;
            this.m_dtBefore.Format = DateTimePickerFormat.Custom;
            this.m_dtBefore.Location = new Point(362, 17);
            this.m_dtBefore.Name = "m_dtBefore";
            this.m_dtBefore.Size = new Size(129, 20);
            this.m_dtBefore.TabIndex = 5;
            // 
            // m_dtSince
            // 
            this.m_dtSince.CustomFormat = "\"yyyy-MM-dd HH:mm\"";
            this.m_dtSince.Enabled = false;
            this.m_dtSince.Format = DateTimePickerFormat.Custom;
            this.m_dtSince.Location = new Point(164, 16);
            this.m_dtSince.Name = "m_dtSince";
            this.m_dtSince.Size = new Size(130, 20);
            this.m_dtSince.TabIndex = 4;
            // 
            // m_rdRange
            // 
            this.m_rdRange.AutoSize = true;
            this.m_rdRange.Location = new Point(497, 19);
            this.m_rdRange.Name = "m_rdRange";
            this.m_rdRange.Size = new Size(60, 17);
            this.m_rdRange.TabIndex = 3;
            this.m_rdRange.Text = "Range:";
            this.m_rdRange.UseVisualStyleBackColor = true;
            this.m_rdRange.CheckedChanged += new EventHandler(this.m_rdRange_CheckedChanged);
            // 
            // m_rdBefore
            // 
            this.m_rdBefore.AutoSize = true;
            this.m_rdBefore.Location = new Point(300, 18);
            this.m_rdBefore.Name = "m_rdBefore";
            this.m_rdBefore.Size = new Size(59, 17);
            this.m_rdBefore.TabIndex = 2;
            this.m_rdBefore.Text = "Before:";
            this.m_rdBefore.UseVisualStyleBackColor = true;
            this.m_rdBefore.CheckedChanged += new EventHandler(this.m_rdBefore_CheckedChanged);
            // 
            // m_rdSince
            // 
            this.m_rdSince.AutoSize = true;
            this.m_rdSince.Location = new Point(103, 18);
            this.m_rdSince.Name = "m_rdSince";
            this.m_rdSince.Size = new Size(55, 17);
            this.m_rdSince.TabIndex = 1;
            this.m_rdSince.Text = "Since:";
            this.m_rdSince.UseVisualStyleBackColor = true;
            this.m_rdSince.CheckedChanged += new EventHandler(this.m_rdSince_CheckedChanged);
            // 
            // m_rdAllHistory
            // 
            this.m_rdAllHistory.AutoSize = true;
            this.m_rdAllHistory.Checked = true;
            this.m_rdAllHistory.Location = new Point(26, 18);
            this.m_rdAllHistory.Name = "m_rdAllHistory";
            this.m_rdAllHistory.Size = new Size(71, 17);
            this.m_rdAllHistory.TabIndex = 0;
            this.m_rdAllHistory.TabStop = true;
            this.m_rdAllHistory.Text = "All History";
            this.m_rdAllHistory.UseVisualStyleBackColor = true;
            // 
            // m_HLContext
            // 
            this.m_HLContext.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.m_HLContext.BackColor = SystemColors.Control;
            this.m_HLContext.Location = new Point(3, 120);
            this.m_HLContext.Name = "m_HLContext";
            this.m_HLContext.Size = new Size(920, 582);
            this.m_HLContext.TabIndex = 10;
            // 
            // m_chkEnableRelevance
            // 
            this.m_chkEnableRelevance.AutoSize = true;
            this.m_chkEnableRelevance.Location = new Point(289, 93);
            this.m_chkEnableRelevance.Name = "m_chkEnableRelevance";
            this.m_chkEnableRelevance.Size = new Size(114, 17);
            this.m_chkEnableRelevance.TabIndex = 39;
            this.m_chkEnableRelevance.Text = "Enable Relevance";
            this.m_chkEnableRelevance.UseVisualStyleBackColor = true;
            this.m_chkEnableRelevance.CheckedChanged += new EventHandler(this.m_chkEnableRelevance_CheckedChanged);
            // 
            // m_nRelevance
            // 
            this.m_nRelevance.AutoSize = false;
            this.m_nRelevance.Enabled = false;
            this.m_nRelevance.Location = new Point(409, 81);
            this.m_nRelevance.Maximum = 9;
            this.m_nRelevance.Name = "m_nRelevance";
            this.m_nRelevance.Size = new Size(122, 29);
            this.m_nRelevance.TabIndex = 37;
            this.m_nRelevance.TickStyle = TickStyle.TopLeft;
            // 
            // SearchPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.m_chkEnableRelevance);
            this.Controls.Add(this.m_nRelevance);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.m_chkSuppressHLOnlyStories);
            this.Controls.Add(this.m_txtLimit);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_HLContext);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_btnClose);
            this.Controls.Add(this.m_btnNextPage);
            this.Controls.Add(this.m_btnSearch);
            this.Controls.Add(this.m_btnSelectWires);
            this.Controls.Add(this.m_txtFilterString);
            this.Controls.Add(this.label1);
            this.Name = "SearchPage";
            this.Size = new Size(926, 705);
            this.Load += new EventHandler(this.ProfilePage_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((ISupportInitialize)(this.m_nRelevance)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
	}

    /// <summary>
    /// A search page whose Close button raises MustClose, so a host can remove it.
    /// </summary>
    public class ClosableSearchPage : SearchPage, IClosable
    {
        protected override void OnCloseClick()
        {
            // The event is raised with this page as sender and null arguments, and only if a
            // handler is attached.
            if (MustClose != null) { MustClose(this, null); }
        }

        public ClosableSearchPage()
            : base()
        {
        }

        public event EventHandler MustClose;
    }

}
