/*
 * Hosts an alert page for one alert and reports the session's connection state through a coloured
 * button. The constructor subscribes to connection changes. Load finds or creates the alert named
 * "Alert For Demo" and starts a ClosableAlertPage on it. Hovering over the status button shows the
 * latest status message. Any close, including one triggered by the page's MustClose event, runs
 * FormClosed, which detaches the handler, shuts the page down, stops the session and exits.
 */
using System;
using System.Windows.Forms;
using DorraNo.IxlaNex.API.News;
using DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleAlertGUI
{
    public class MainWnd : Form
    {
        // required designer variable.
        private System.ComponentModel.IContainer components = null;

        private Button m_btnCxnStatus;
        private SplitContainer splitContainer;
        /// <summary>
        /// Updated on each connection change but only displayed while the mouse is over the status
        /// button.
        /// </summary>
        private string m_CxnMessage = "Connection Status";
        private Label label1;
        private IxlaNexSession m_IxlaNex;
        private ClosableAlertPage m_AlertPage;

        public MainWnd(IxlaNexSession session)
        {
            InitializeComponent();

            m_IxlaNex = session;
            m_IxlaNex.ConnectionStatusChanged += new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

            // Appends the application's product version to the designer title.
            Text = Text + " - version:" + Application.ProductVersion;
        }

        private void MainWnd_Load(object sender, EventArgs e)
        {
            IAlertMgr mgr = m_IxlaNex.GetAlertMgr();

            
            // An alert with this UID is reused; otherwise a new one is created if the manager
            // reports any available, else the first existing alert is taken and renamed to this
            // UID.
            var alert = mgr.GetAlertObjectByUID("Alert For Demo");
            if (alert == null)
            {
                if (mgr.AnyAvailable)
                {
                    alert = mgr.CreateAlertObject("Alert For Demo");
                }
                else
                {
                    alert = mgr.GetAlertObjects()[0];
                    alert.UID = "Alert For Demo";
                }
            }

            m_AlertPage = new ClosableAlertPage();
            m_AlertPage.Dock = DockStyle.Fill;
            m_AlertPage.Start(m_IxlaNex, alert);
            m_AlertPage.MustClose += new EventHandler(m_AlertPage_MustClose);

            splitContainer.Panel2.Controls.Add(m_AlertPage);
        }

        private void m_AlertPage_MustClose(object sender, EventArgs e)
        {
            Close();
        }

        private void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // The same args go through BeginInvoke so OnCxnStatusChanged runs on the form's
            // thread.
            this.BeginInvoke(new EventHandler<ConnectionStatusChangedEventArgs>(OnCxnStatusChanged), this, e);
        }

        private void OnCxnStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // StoppedException gives red, DisconnectedException gives yellow, and anything else,
            // including a null error, gives green with the default text.
            if (e.Error is StoppedException)
            {
                m_btnCxnStatus.BackColor = System.Drawing.Color.Red;
                m_CxnMessage = "Your session has been terminated: " + e.Error.Message;
            }
            else if (e.Error is DisconnectedException)
            {
                m_btnCxnStatus.BackColor = System.Drawing.Color.Yellow;
                m_CxnMessage = "Your connection has been interrupted, will retry... :" + e.Error.Message;
            }
            else
            {
                m_btnCxnStatus.BackColor = System.Drawing.Color.LimeGreen;
                m_CxnMessage = "Connection Status";
            }
        }

        private void m_btnCxnStatus_MouseEnter(object sender, EventArgs e)
        {
            m_btnCxnStatus.Text = m_CxnMessage;
        }

        private void m_btnCxnStatus_MouseLeave(object sender, EventArgs e)
        {
            // Restores the fixed caption rather than m_CxnMessage, so the detail appears only on
            // hover.
            m_btnCxnStatus.Text = "Connection Status";
        }

        private void m_btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainWnd_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaching first keeps later status changes from being queued onto a closing form,
            // and the page is shut down before the session it was started with is stopped.
            m_IxlaNex.ConnectionStatusChanged -= OnConnectionStatusChanged;

            m_AlertPage.Shutdown(true);
            
            m_IxlaNex.Stop();

            Application.Exit();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_btnCxnStatus = new Button();
            splitContainer = new SplitContainer();
            label1 = new Label();
            splitContainer.Panel1.SuspendLayout();
            splitContainer.SuspendLayout();
            SuspendLayout();
            // 
            // m_btnCxnStatus
            // 
            m_btnCxnStatus.AutoSize = true;
            m_btnCxnStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_btnCxnStatus.BackColor = System.Drawing.Color.LimeGreen;
            m_btnCxnStatus.Location = new System.Drawing.Point(652, 8);
            m_btnCxnStatus.Name = "m_btnCxnStatus";
            m_btnCxnStatus.Size = new System.Drawing.Size(104, 23);
            m_btnCxnStatus.TabIndex = 4;
            m_btnCxnStatus.Text = "Connection Status";
            m_btnCxnStatus.UseVisualStyleBackColor = false;
            m_btnCxnStatus.MouseLeave += new System.EventHandler(m_btnCxnStatus_MouseLeave);
            m_btnCxnStatus.MouseEnter += new System.EventHandler(m_btnCxnStatus_MouseEnter);
            // 
            // splitContainer
            // 
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Location = new System.Drawing.Point(0, 0);
            splitContainer.Name = "splitContainer";
            splitContainer.Orientation = Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            splitContainer.Panel1.Controls.Add(label1);
            splitContainer.Panel1.Controls.Add(m_btnCxnStatus);
            splitContainer.Size = new System.Drawing.Size(954, 746);
            splitContainer.SplitterDistance = 34;
            splitContainer.TabIndex = 5;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(3, 8);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(504, 18);
            label1.TabIndex = 5;
            label1.Text = "Simple Alert for the .NET SDK. Please enter a search filter and click Search.";
            // 
            // MainWnd
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(954, 746);
            Controls.Add(splitContainer);
            Name = "MainWnd";
            ShowIcon = false;
            Text = "Main Window";
            Load += new System.EventHandler(MainWnd_Load);
            FormClosed += new FormClosedEventHandler(MainWnd_FormClosed);
            splitContainer.Panel1.ResumeLayout(false);
            splitContainer.Panel1.PerformLayout();
            splitContainer.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

    }
}
