/*
 * Shows one story string in two overlapping views, an HTML-rendered browser and a plain rich-text
 * box, with two radio buttons choosing which is visible. Callers push text through RenderContent,
 * which updates both views at once, so switching views needs no re-render.
 */
using System;
using System.Windows.Forms;

namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    public class DetachedStoryWnd : Form
    {
        private System.ComponentModel.IContainer components = null;
        private WebBrowser m_StoryRendererInterpreted;
        private RadioButton m_btnRawFormat;
        private RadioButton m_btnInterpretedFormat;
        private RichTextBox m_StoryRendererRaw;

        public DetachedStoryWnd()
        {
            InitializeComponent();
            // Creates the form's and the browser's handles during construction, before the form is
            // shown.
            CreateControl();
            m_StoryRendererInterpreted.CreateControl();
        }
        
        /// <summary>
        /// Write-only: there is no getter, so the text cannot be read back from the form.
        /// </summary>
        public string RenderContent
        {
            set
            {
                m_StoryRendererInterpreted.DocumentText = value;
                m_StoryRendererRaw.Text = value;
                // Also writes the text to storyin.txt in the working directory; any failure is
                // silently ignored.
                try
                {
                    System.IO.File.WriteAllText("storyin.txt", value);
                }
                catch (Exception)
                {
                }
            }
        }

        #region Form Events
        /// <summary>
        /// Both handlers run when the choice changes, and each sets the same visibility pair, so
        /// the two views stay mutually exclusive.
        /// </summary>
        private void m_btnRawFormat_CheckedChanged(object sender, EventArgs e)
        {
            m_StoryRendererRaw.Visible = m_btnRawFormat.Checked;
            m_StoryRendererInterpreted.Visible = !m_btnRawFormat.Checked;
        }

        private void m_btnInterpretedFormat_CheckedChanged(object sender, EventArgs e)
        {
            m_StoryRendererInterpreted.Visible = m_btnInterpretedFormat.Checked;
            m_StoryRendererRaw.Visible = !m_btnInterpretedFormat.Checked;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_StoryRendererInterpreted = new System.Windows.Forms.WebBrowser();
            this.m_btnRawFormat = new System.Windows.Forms.RadioButton();
            this.m_btnInterpretedFormat = new System.Windows.Forms.RadioButton();
            this.m_StoryRendererRaw = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_StoryRendererInterpreted
            // 
            this.m_StoryRendererInterpreted.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            |System.Windows.Forms.AnchorStyles.Left) 
            |System.Windows.Forms.AnchorStyles.Right)));
            this.m_StoryRendererInterpreted.Location = new System.Drawing.Point(0, 29);
            this.m_StoryRendererInterpreted.MinimumSize = new System.Drawing.Size(20, 20);
            this.m_StoryRendererInterpreted.Name = "m_StoryRendererInterpreted";
            this.m_StoryRendererInterpreted.Size = new System.Drawing.Size(605, 372);
            this.m_StoryRendererInterpreted.TabIndex = 0;
            // 
            // m_btnRawFormat
            // 
            this.m_btnRawFormat.AutoSize = true;
            this.m_btnRawFormat.Location = new System.Drawing.Point(12, 6);
            this.m_btnRawFormat.Name = "m_btnRawFormat";
            this.m_btnRawFormat.Size = new System.Drawing.Size(82, 17);
            this.m_btnRawFormat.TabIndex = 1;
            this.m_btnRawFormat.Text = "Raw Format";
            this.m_btnRawFormat.UseVisualStyleBackColor = true;
            this.m_btnRawFormat.CheckedChanged += new System.EventHandler(this.m_btnRawFormat_CheckedChanged);
            // 
            // m_btnInterpretedFormat
            // 
            this.m_btnInterpretedFormat.AutoSize = true;
            this.m_btnInterpretedFormat.Checked = true;
            this.m_btnInterpretedFormat.Location = new System.Drawing.Point(119, 6);
            this.m_btnInterpretedFormat.Name = "m_btnInterpretedFormat";
            this.m_btnInterpretedFormat.Size = new System.Drawing.Size(111, 17);
            this.m_btnInterpretedFormat.TabIndex = 2;
            this.m_btnInterpretedFormat.TabStop = true;
            this.m_btnInterpretedFormat.Text = "Interpreted Format";
            this.m_btnInterpretedFormat.UseVisualStyleBackColor = true;
            this.m_btnInterpretedFormat.CheckedChanged += new System.EventHandler(this.m_btnInterpretedFormat_CheckedChanged);
            // 
            // m_StoryRendererRaw
            // 
            this.m_StoryRendererRaw.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            |System.Windows.Forms.AnchorStyles.Left) 
            |System.Windows.Forms.AnchorStyles.Right)));
            this.m_StoryRendererRaw.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_StoryRendererRaw.Font = new System.Drawing.Font("Arial Unicode MS", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_StoryRendererRaw.Location = new System.Drawing.Point(0, 29);
            this.m_StoryRendererRaw.Name = "m_StoryRendererRaw";
            this.m_StoryRendererRaw.Size = new System.Drawing.Size(605, 372);
            this.m_StoryRendererRaw.TabIndex = 3;
            this.m_StoryRendererRaw.Text = "";
            this.m_StoryRendererRaw.Visible = false;
            // 
            // DetachedStoryWnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(605, 401);
            this.Controls.Add(this.m_StoryRendererRaw);
            this.Controls.Add(this.m_btnInterpretedFormat);
            this.Controls.Add(this.m_btnRawFormat);
            this.Controls.Add(this.m_StoryRendererInterpreted);
            this.Name = "DetachedStoryWnd";
            this.ShowIcon = false;
            this.Text = "Story Window";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
