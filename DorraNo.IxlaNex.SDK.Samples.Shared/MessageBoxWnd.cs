/*
 * A small modeless window showing a caption and a message, with an OK button that closes it. The
 * static Show builds and displays a new window on each call and returns at once without waiting
 * for the user. The constructor sets the caption and message after InitializeComponent, so the
 * placeholder label text is replaced.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class MessageBoxWnd : Form
    {
        private IContainer components;
        private Button m_btnOK;
        private Label m_txtMessage;

        public MessageBoxWnd(string caption, string message)
        {
            this.InitializeComponent();
            base.Text = caption;
            this.m_txtMessage.Text = message;
        }

        public static void Show(string caption, string message)
        {
            new MessageBoxWnd(caption, message).Show();
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            base.Close();
        }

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
            this.m_btnOK = new Button();
            this.m_txtMessage = new Label();
            base.SuspendLayout();
            this.m_btnOK.DialogResult = DialogResult.OK;
            this.m_btnOK.Location = new Point(150, 0xdb);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new Size(0x4b, 0x17);
            this.m_btnOK.TabIndex = 0;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new EventHandler(this.m_btnOK_Click);
            this.m_txtMessage.Font = new Font("Arial Unicode MS", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.m_txtMessage.Location = new Point(2, 4);
            this.m_txtMessage.Name = "m_txtMessage";
            this.m_txtMessage.Size = new Size(0x120, 0xcc);
            this.m_txtMessage.TabIndex = 1;
            this.m_txtMessage.Text = "label1";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x17d, 0xfe);
            base.Controls.Add(this.m_txtMessage);
            base.Controls.Add(this.m_btnOK);
            base.Name = "MessageBoxWnd";
            this.Text = "Message";
            base.ResumeLayout(false);
        }
    }
}
