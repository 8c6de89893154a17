/*
 * Shows a status window while the alert manager is fetched from the session passed to the
 * constructor, then hands that session to MainWnd. On Load the form subscribes to the session's
 * connection changes and the manager's Completed event, then starts RetrieveAsync. Whichever
 * handler succeeds opens MainWnd and closes this form, while errors are written into the status
 * label. Exit stops the session and quits the application.
 */
using System;
using System.Windows.Forms;
using DorraNo.IxlaNex.API.News;
using DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleAlertGUI
{
    internal class AlertMgrRetrievalWnd : Form
    {
        // required designer variable.
        private System.ComponentModel.IContainer components = null;

        private Label label1;
        private Label m_txtLoginStatus;
        private Button m_btnExit;

        /// <summary>
        /// Set by the constructor, used by every handler, and cleared only in Close(bool).
        /// </summary>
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
        /// Unsubscribing before Stop means this form stops reacting to status changes once shutdown
        /// begins; Application.Exit then ends the message loop.
        /// </summary>
        private void Close(bool exitclicked)
        {
            m_IxlaNex.ConnectionStatusChanged -= new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

            m_IxlaNex.Stop();
            m_IxlaNex = null;

            Close();

            Application.Exit();
        }

        private void AlertMgrRetrievalWnd_Load(object sender, EventArgs e)
        {
            // Both handlers are attached before RetrieveAsync starts, so they are in place when it
            // reports back.
            m_IxlaNex.ConnectionStatusChanged += new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

            var mgr = m_IxlaNex.GetAlertMgr();

            mgr.Completed += new EventHandler<AlertMgrRetrievalCompletedEventArgs>(OnAlertMgrRetrievalCompleted);

            mgr.RetrieveAsync(null);
        }

        private void OnAlertMgrRetrievalCompleted(object sender, AlertMgrRetrievalCompletedEventArgs e)
        {
            IAlertMgr mgr = m_IxlaNex.GetAlertMgr();

            // A new delegate instance still removes the handler because delegate equality compares
            // target and method.
            mgr.Completed -= new EventHandler<AlertMgrRetrievalCompletedEventArgs>(OnAlertMgrRetrievalCompleted);

            m_IxlaNex.ConnectionStatusChanged -= new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

            // Both outcomes are queued with BeginInvoke so controls are touched on the form's
            // thread; on error the form stays open and Exit is the way out.
            if (e.Error != null)
            {
                this.BeginInvoke(new EventHandler((s, ea) =>
                    {
                        m_txtLoginStatus.Text = e.Error.Message;
                    }), this, EventArgs.Empty);
            }
            else
            {
                this.BeginInvoke(new EventHandler((s, ea) =>
                    {
                        MainWnd newWnd = new MainWnd(m_IxlaNex);
                        newWnd.Show();
                        // This is the parameterless Form.Close, not Close(bool), so the session
                        // keeps running for MainWnd.
                        this.Close();
                    }), this, EventArgs.Empty);
            }
        }

        private void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            if (e.Error != null)
            {
                // On a connection error the args get CancelRetry set and the error text replaces
                // the status message.
                e.CancelRetry = true;

                this.BeginInvoke(new EventHandler((s, ea) =>
                    {
                        m_txtLoginStatus.Text = e.Error.Message;
                    }), this, EventArgs.Empty);
            }
            else
            {
                this.BeginInvoke(new EventHandler((s, ea) =>
                    {
                        // A successful status change opens MainWnd without waiting for the alert
                        // retrieval to complete.
                        m_IxlaNex.ConnectionStatusChanged -= new EventHandler<ConnectionStatusChangedEventArgs>(OnConnectionStatusChanged);

                        MainWnd newWnd = new MainWnd(m_IxlaNex);
                        newWnd.Show();
                        this.Close();
                    }), this, EventArgs.Empty);
            }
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
            label1 = new Label();
            m_txtLoginStatus = new Label();
            m_btnExit = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(8, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(40, 13);
            label1.TabIndex = 0;
            label1.Text = "Status:";
            // 
            // m_txtLoginStatus
            // 
            m_txtLoginStatus.Location = new System.Drawing.Point(8, 33);
            m_txtLoginStatus.Name = "m_txtLoginStatus";
            m_txtLoginStatus.Size = new System.Drawing.Size(367, 123);
            m_txtLoginStatus.TabIndex = 1;
            m_txtLoginStatus.Text = "Retrieving alerts definition from server.";
            // 
            // m_btnExit
            // 
            m_btnExit.Location = new System.Drawing.Point(166, 169);
            m_btnExit.Name = "m_btnExit";
            m_btnExit.Size = new System.Drawing.Size(75, 23);
            m_btnExit.TabIndex = 2;
            m_btnExit.Text = "Exit";
            m_btnExit.UseVisualStyleBackColor = true;
            m_btnExit.Click += new System.EventHandler(m_btnExit_Click);
            // 
            // AlertMgrRetrievalWnd
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(387, 204);
            ControlBox = false;
            Controls.Add(m_btnExit);
            Controls.Add(m_txtLoginStatus);
            Controls.Add(label1);
            Name = "AlertMgrRetrievalWnd";
            ShowIcon = false;
            Text = "Retrieving Alerts";
            Load += new System.EventHandler(AlertMgrRetrievalWnd_Load);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
