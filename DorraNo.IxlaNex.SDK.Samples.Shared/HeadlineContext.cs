/*
 * A WinForms panel that lists headlines in a grid and shows the selected one's metadata, tickers,
 * synopsis and story. Headlines enter through AddOldHeadlines and AddNewHeadlines into
 * m_HeadlinesSource, which the grid is bound to. The control never fetches stories itself:
 * selecting a row, changing the format or toggling chained stories raises ReadStoryEvent with the
 * resource ID, format and chained flag, and a story appears only once a listener sets StoryText.
 * StoryText fills the inline box and, while it is open, the detached window.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DorraNo.IxlaNex.API.News;

    public class HeadlineContext : UserControl
    {
        private IContainer components;
        private DataGridView m_Headlines;
        private Label label1;
        private TextBox m_txtMetaData;
        private TextBox m_txtTickers;
        private Label label2;
        private TextBox m_txtSynpsis;
        private Label label3;
        private Label label4;
        private Label label5;
        private RadioButton m_rdFormatPlain;
        private RadioButton m_rdFormatXMLNews;
        private RadioButton m_rdFormatHTML;
        private RichTextBox m_txtStoryRenderer;
        private CheckBox m_chkShowTickerRelevance;
        private CheckBox m_chkShowMetaDataRelevance;
        private CheckBox m_chkShowChained;
        private TextBox m_txtCustomFormat;
        private RadioButton m_rdFormatCustom;
        private LinkLabel m_btnDetachStoryWnd;
        /// <summary>
        /// Data source of the grid; the grid's rows follow the Headline objects added to or removed
        /// from this list.
        /// </summary>
        private BindingList<Headline> m_HeadlinesSource;

        /// <summary>
        /// Detached story window; null when not open, which is what StoryText and the detach link
        /// check.
        /// </summary>
        private DetachedStoryWnd m_StoryWnd;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle alternatingRowStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
            this.m_Headlines = new DataGridView();
            this.label1 = new Label();
            this.m_txtMetaData = new TextBox();
            this.m_txtTickers = new TextBox();
            this.label2 = new Label();
            this.m_txtSynpsis = new TextBox();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.m_rdFormatPlain = new RadioButton();
            this.m_rdFormatXMLNews = new RadioButton();
            this.m_rdFormatHTML = new RadioButton();
            this.m_txtStoryRenderer = new RichTextBox();
            this.m_chkShowTickerRelevance = new CheckBox();
            this.m_chkShowMetaDataRelevance = new CheckBox();
            this.m_chkShowChained = new CheckBox();
            this.m_txtCustomFormat = new TextBox();
            this.m_rdFormatCustom = new RadioButton();
            this.m_btnDetachStoryWnd = new LinkLabel();
            ((ISupportInitialize)this.m_Headlines).BeginInit();
            base.SuspendLayout();
            this.m_Headlines.AllowUserToAddRows = false;
            this.m_Headlines.AllowUserToDeleteRows = false;
            this.m_Headlines.AllowUserToResizeRows = false;
            alternatingRowStyle.BackColor = Color.Cornsilk;
            this.m_Headlines.AlternatingRowsDefaultCellStyle = alternatingRowStyle;
            this.m_Headlines.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_Headlines.BackgroundColor = SystemColors.Window;
            this.m_Headlines.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = SystemColors.Window;
            cellStyle.Font = new Font("Arial Unicode MS", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            cellStyle.ForeColor = SystemColors.ControlText;
            cellStyle.SelectionBackColor = SystemColors.Highlight;
            cellStyle.SelectionForeColor = SystemColors.HighlightText;
            cellStyle.WrapMode = DataGridViewTriState.False;
            this.m_Headlines.DefaultCellStyle = cellStyle;
            // Rows as high as the 12 pt cell font; in lower rows Mono draws no text.
            this.m_Headlines.RowTemplate.Height = 0x1c;
            this.m_Headlines.Location = new Point(0, 0);
            this.m_Headlines.MultiSelect = false;
            this.m_Headlines.Name = "m_Headlines";
            this.m_Headlines.RowHeadersVisible = false;
            this.m_Headlines.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.m_Headlines.ShowEditingIcon = false;
            this.m_Headlines.ShowRowErrors = false;
            this.m_Headlines.Size = new Size(0x30f, 0xd8);
            this.m_Headlines.TabIndex = 0;
            this.m_Headlines.SelectionChanged += new EventHandler(this.m_Headlines_SelectionChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 0xdb);
            this.label1.Name = "label1";
            this.label1.Size = new Size(60, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Meta Data:";
            this.m_txtMetaData.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_txtMetaData.Location = new Point(3, 0xeb);
            this.m_txtMetaData.Multiline = true;
            this.m_txtMetaData.Name = "m_txtMetaData";
            this.m_txtMetaData.ScrollBars = ScrollBars.Vertical;
            this.m_txtMetaData.Size = new Size(0x309, 0x49);
            this.m_txtMetaData.TabIndex = 2;
            this.m_txtTickers.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_txtTickers.Location = new Point(3, 0x148);
            this.m_txtTickers.Multiline = true;
            this.m_txtTickers.Name = "m_txtTickers";
            this.m_txtTickers.ScrollBars = ScrollBars.Vertical;
            this.m_txtTickers.Size = new Size(0x309, 0x20);
            this.m_txtTickers.TabIndex = 4;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 0x137);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x52, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Ticker Symbols:";
            this.m_txtSynpsis.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_txtSynpsis.Location = new Point(3, 380);
            this.m_txtSynpsis.Multiline = true;
            this.m_txtSynpsis.Name = "m_txtSynpsis";
            this.m_txtSynpsis.ScrollBars = ScrollBars.Vertical;
            this.m_txtSynpsis.Size = new Size(0x309, 0x36);
            this.m_txtSynpsis.TabIndex = 6;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 0x16b);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x34, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Synopsis:";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(3, 0x1b9);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x22, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Story:";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(0x34, 0x1b9);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0x2a, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Format:";
            this.m_rdFormatPlain.AutoSize = true;
            this.m_rdFormatPlain.Checked = true;
            this.m_rdFormatPlain.Location = new Point(100, 0x1b7);
            this.m_rdFormatPlain.Name = "m_rdFormatPlain";
            this.m_rdFormatPlain.Size = new Size(0x38, 0x11);
            this.m_rdFormatPlain.TabIndex = 10;
            this.m_rdFormatPlain.TabStop = true;
            this.m_rdFormatPlain.Tag = "";
            this.m_rdFormatPlain.Text = "PLAIN";
            this.m_rdFormatPlain.UseVisualStyleBackColor = true;
            this.m_rdFormatPlain.CheckedChanged += new EventHandler(this.OnStoryFormatChanged);
            this.m_rdFormatXMLNews.AutoSize = true;
            this.m_rdFormatXMLNews.Location = new Point(0xdf, 0x1b7);
            this.m_rdFormatXMLNews.Name = "m_rdFormatXMLNews";
            this.m_rdFormatXMLNews.Size = new Size(80, 0x11);
            this.m_rdFormatXMLNews.TabIndex = 11;
            this.m_rdFormatXMLNews.Text = "XMLNEWS";
            this.m_rdFormatXMLNews.UseVisualStyleBackColor = true;
            this.m_rdFormatXMLNews.CheckedChanged += new EventHandler(this.OnStoryFormatChanged);
            this.m_rdFormatHTML.AutoSize = true;
            this.m_rdFormatHTML.Location = new Point(0xa2, 0x1b7);
            this.m_rdFormatHTML.Name = "m_rdFormatHTML";
            this.m_rdFormatHTML.Size = new Size(0x37, 0x11);
            this.m_rdFormatHTML.TabIndex = 12;
            this.m_rdFormatHTML.Tag = "";
            this.m_rdFormatHTML.Text = "HTML";
            this.m_rdFormatHTML.UseVisualStyleBackColor = true;
            this.m_rdFormatHTML.CheckedChanged += new EventHandler(this.OnStoryFormatChanged);
            this.m_txtStoryRenderer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_txtStoryRenderer.DetectUrls = false;
            this.m_txtStoryRenderer.Font = new Font("Arial Unicode MS", 11.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.m_txtStoryRenderer.Location = new Point(3, 0x1c9);
            this.m_txtStoryRenderer.Name = "m_txtStoryRenderer";
            this.m_txtStoryRenderer.Size = new Size(0x309, 150);
            this.m_txtStoryRenderer.TabIndex = 13;
            this.m_txtStoryRenderer.Text = "";
            this.m_chkShowTickerRelevance.AutoSize = true;
            this.m_chkShowTickerRelevance.Checked = true;
            this.m_chkShowTickerRelevance.CheckState = CheckState.Checked;
            this.m_chkShowTickerRelevance.Location = new Point(0x6c, 310);
            this.m_chkShowTickerRelevance.Name = "m_chkShowTickerRelevance";
            this.m_chkShowTickerRelevance.Size = new Size(0x8d, 0x11);
            this.m_chkShowTickerRelevance.TabIndex = 14;
            this.m_chkShowTickerRelevance.Text = "Show Ticker Relevance";
            this.m_chkShowTickerRelevance.UseVisualStyleBackColor = true;
            this.m_chkShowTickerRelevance.CheckedChanged += new EventHandler(this.m_chkShowTickerRelevance_CheckedChanged);
            this.m_chkShowMetaDataRelevance.AutoSize = true;
            this.m_chkShowMetaDataRelevance.Checked = true;
            this.m_chkShowMetaDataRelevance.CheckState = CheckState.Checked;
            this.m_chkShowMetaDataRelevance.Location = new Point(0x6c, 0xda);
            this.m_chkShowMetaDataRelevance.Name = "m_chkShowMetaDataRelevance";
            this.m_chkShowMetaDataRelevance.Size = new Size(0x9c, 0x11);
            this.m_chkShowMetaDataRelevance.TabIndex = 15;
            this.m_chkShowMetaDataRelevance.Text = "Show Metadata Relevance";
            this.m_chkShowMetaDataRelevance.UseVisualStyleBackColor = true;
            this.m_chkShowMetaDataRelevance.CheckedChanged += new EventHandler(this.m_chkShowMetaDataRelevance_CheckedChanged);
            this.m_chkShowChained.AutoSize = true;
            this.m_chkShowChained.Checked = true;
            this.m_chkShowChained.CheckState = CheckState.Checked;
            this.m_chkShowChained.Location = new Point(0x20b, 440);
            this.m_chkShowChained.Name = "m_chkShowChained";
            this.m_chkShowChained.Size = new Size(130, 0x11);
            this.m_chkShowChained.TabIndex = 0x10;
            this.m_chkShowChained.Text = "Show Chained Stories";
            this.m_chkShowChained.UseVisualStyleBackColor = true;
            this.m_chkShowChained.CheckedChanged += new EventHandler(this.m_chkShowChained_CheckedChanged);
            this.m_txtCustomFormat.Location = new Point(0x17a, 0x1b6);
            this.m_txtCustomFormat.Name = "m_txtCustomFormat";
            this.m_txtCustomFormat.Size = new Size(0x8b, 20);
            this.m_txtCustomFormat.TabIndex = 0x12;
            this.m_rdFormatCustom.AutoSize = true;
            this.m_rdFormatCustom.Location = new Point(0x135, 0x1b7);
            this.m_rdFormatCustom.Name = "m_rdFormatCustom";
            this.m_rdFormatCustom.Size = new Size(0x3f, 0x11);
            this.m_rdFormatCustom.TabIndex = 0x13;
            this.m_rdFormatCustom.Text = "Custom:";
            this.m_rdFormatCustom.UseVisualStyleBackColor = true;
            this.m_btnDetachStoryWnd.AutoSize = true;
            this.m_btnDetachStoryWnd.Location = new Point(670, 440);
            this.m_btnDetachStoryWnd.Name = "m_btnDetachStoryWnd";
            this.m_btnDetachStoryWnd.Size = new Size(0x45, 13);
            this.m_btnDetachStoryWnd.TabIndex = 20;
            this.m_btnDetachStoryWnd.TabStop = true;
            this.m_btnDetachStoryWnd.Text = "Detach Story";
            this.m_btnDetachStoryWnd.Click += new EventHandler(this.m_btnDetachStoryWnd_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.BackColor = SystemColors.Control;
            base.Controls.Add(this.m_btnDetachStoryWnd);
            base.Controls.Add(this.m_rdFormatCustom);
            base.Controls.Add(this.m_txtCustomFormat);
            base.Controls.Add(this.m_chkShowChained);
            base.Controls.Add(this.m_chkShowMetaDataRelevance);
            base.Controls.Add(this.m_chkShowTickerRelevance);
            base.Controls.Add(this.m_txtStoryRenderer);
            base.Controls.Add(this.m_rdFormatHTML);
            base.Controls.Add(this.m_rdFormatXMLNews);
            base.Controls.Add(this.m_rdFormatPlain);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.m_txtSynpsis);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.m_txtTickers);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.m_txtMetaData);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.m_Headlines);
            base.Name = "HeadlineContext";
            base.Size = new Size(0x30f, 610);
            ((ISupportInitialize)this.m_Headlines).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public HeadlineContext()
        {
            this.InitializeComponent();
            this.m_HeadlinesSource = new BindingList<Headline>();
            this.m_Headlines.DataSource = this.m_HeadlinesSource;
            this.m_HeadlinesSource.ListChanged += new ListChangedEventHandler(this.OnHeadlinesSourceChanged);
            // The HeadlineText column is looked up only after binding; if it is not there the null
            // check leaves the default column width.
            DataGridViewColumn column = this.m_Headlines.Columns["HeadlineText"];
            if (column != null)
            {
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
        }

        private void OnHeadlinesSourceChanged(object sender, ListChangedEventArgs e)
        {
            // The header shows the grid's row count, so after three adds it reads "Headlines (3)".
            this.m_Headlines.Columns["HeadlineText"].HeaderText = string.Format("Headlines ({0})", this.m_Headlines.RowCount);
        }

        /// <summary>
        /// Appends in list order, so these headlines go below any already shown.
        /// </summary>
        public void AddOldHeadlines(List<IHeadline> hls)
        {
            foreach (IHeadline headline in hls)
            {
                this.m_HeadlinesSource.Add(Headline.Parse(headline));
            }
        }

        /// <summary>
        /// Each headline is inserted at the top in turn, so the list's last item ends up first:
        /// adding [A, B] to a grid holding [C] gives B, A, C.
        /// </summary>
        public void AddNewHeadlines(List<IHeadline> hls)
        {
            foreach (IHeadline headline in hls)
            {
                this.m_HeadlinesSource.Insert(0, Headline.Parse(headline));
            }
        }

        public void ClearHeadlines()
        {
            this.m_HeadlinesSource.Clear();
        }

        /// <summary>
        /// Write-only; the text is pushed to the detached window too, so both show the same story.
        /// </summary>
        public string StoryText
        {
            set
            {
                this.m_txtStoryRenderer.Text = value;
                if (this.m_StoryWnd != null)
                {
                    this.m_StoryWnd.RenderContent = value;
                }
            }
        }

        /// <summary>
        /// Raising does nothing when no listener is attached.
        /// </summary>
        private void OnReadStory(string rid, string format, bool showchained)
        {
            if (this.ReadStoryEvent != null)
            {
                this.ReadStoryEvent(rid, format, showchained);
            }
        }

        public event ReadStoryEventHandler ReadStoryEvent;

        /// <summary>
        /// Every pane, and the detached window, is cleared first, so losing the selection leaves
        /// nothing from the previous row.
        /// </summary>
        private void m_Headlines_SelectionChanged(object sender, EventArgs e)
        {
            this.m_txtMetaData.Text = "";
            this.m_txtSynpsis.Text = "";
            this.m_txtTickers.Text = "";
            this.StoryText = "";
            if (this.m_Headlines.SelectedRows.Count != 0)
            {
                Headline dataBoundItem = this.m_Headlines.SelectedRows[0].DataBoundItem as Headline;
                this.m_txtMetaData.Text = this.m_chkShowMetaDataRelevance.Checked ? dataBoundItem.ValuedMetadata() : dataBoundItem.Metadata();
                this.m_txtTickers.Text = this.m_chkShowTickerRelevance.Checked ? dataBoundItem.ValuedTickers() : dataBoundItem.Tickers();
                this.m_txtSynpsis.Text = dataBoundItem.Synopsis();
                // With Custom chosen and a blank format box, no story is requested, so the story
                // pane stays empty.
                if (!this.m_rdFormatCustom.Checked || !this.m_txtCustomFormat.Text.Trim().Equals(""))
                {
                    this.OnReadStory(dataBoundItem.RID(), this.SelectedStoryFormat(), this.m_chkShowChained.Checked);
                }
            }
        }

        /// <summary>
        /// Returns the checked radio's caption, for example "HTML", as the format name; if none of
        /// those three is checked, the custom box text is returned as typed, without trimming.
        /// </summary>
        private string SelectedStoryFormat()
        {
            if (this.m_rdFormatPlain.Checked)
            {
                return this.m_rdFormatPlain.Text;
            }
            if (this.m_rdFormatHTML.Checked)
            {
                return this.m_rdFormatHTML.Text;
            }
            if (this.m_rdFormatXMLNews.Checked)
            {
                return this.m_rdFormatXMLNews.Text;
            }
            return this.m_txtCustomFormat.Text;
        }

        private void OnStoryFormatChanged(object sender, EventArgs e)
        {
            // Clears the story first so text in the previous format does not stay on screen.
            this.StoryText = "";
            if (this.m_Headlines.SelectedRows.Count != 0)
            {
                if (!this.m_rdFormatCustom.Checked || !this.m_txtCustomFormat.Text.Trim().Equals(""))
                {
                    Headline dataBoundItem = this.m_Headlines.SelectedRows[0].DataBoundItem as Headline;
                    this.OnReadStory(dataBoundItem.RID(), this.SelectedStoryFormat(), this.m_chkShowChained.Checked);
                }
            }
        }

        /// <summary>
        /// Only redraws the metadata pane from the stored headline; no story is requested.
        /// </summary>
        private void m_chkShowMetaDataRelevance_CheckedChanged(object sender, EventArgs e)
        {
            if (this.m_Headlines.SelectedRows.Count != 0)
            {
                Headline dataBoundItem = this.m_Headlines.SelectedRows[0].DataBoundItem as Headline;
                this.m_txtMetaData.Text = this.m_chkShowMetaDataRelevance.Checked ? dataBoundItem.ValuedMetadata() : dataBoundItem.Metadata();
            }
        }

        /// <summary>
        /// Same as the metadata toggle, for the ticker pane.
        /// </summary>
        private void m_chkShowTickerRelevance_CheckedChanged(object sender, EventArgs e)
        {
            if (this.m_Headlines.SelectedRows.Count != 0)
            {
                Headline dataBoundItem = this.m_Headlines.SelectedRows[0].DataBoundItem as Headline;
                this.m_txtTickers.Text = this.m_chkShowTickerRelevance.Checked ? dataBoundItem.ValuedTickers() : dataBoundItem.Tickers();
            }
        }

        /// <summary>
        /// Asks again with the new chained setting, unless Custom is chosen with a blank format
        /// box. The old text stays until StoryText is set.
        /// </summary>
        private void m_chkShowChained_CheckedChanged(object sender, EventArgs e)
        {
            if (this.m_Headlines.SelectedRows.Count != 0
                && (!this.m_rdFormatCustom.Checked || !this.m_txtCustomFormat.Text.Trim().Equals("")))
            {
                Headline dataBoundItem = this.m_Headlines.SelectedRows[0].DataBoundItem as Headline;
                this.OnReadStory(dataBoundItem.RID(), this.SelectedStoryFormat(), this.m_chkShowChained.Checked);
            }
        }

        /// <summary>
        /// The window is created once; later clicks only copy the current story into it again.
        /// </summary>
        private void m_btnDetachStoryWnd_Click(object sender, EventArgs e)
        {
            if (this.m_StoryWnd == null)
            {
                this.m_StoryWnd = new DetachedStoryWnd();
                this.m_StoryWnd.FormClosed += new FormClosedEventHandler(this.StoryWndClosed);
                this.m_StoryWnd.Show();
            }
            this.m_StoryWnd.RenderContent = this.m_txtStoryRenderer.Text;
        }

        /// <summary>
        /// Unhooking, disposing and nulling the field let the next click build a new window and
        /// stop StoryText writing to a closed one.
        /// </summary>
        private void StoryWndClosed(object sender, FormClosedEventArgs e)
        {
            this.m_StoryWnd.FormClosed -= new FormClosedEventHandler(this.StoryWndClosed);
            this.m_StoryWnd.Dispose();
            this.m_StoryWnd = null;
        }
    }
}
