using System;
using System.Threading;
using System.Windows.Forms;
using DorraNo.IxlaNex.API.News;
using DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleAlertGUI
{
    static class Program
    {
        /// <summary>
        /// Connects, then hands the session to the retrieval window; the windows end the message
        /// loop with Application.Exit.
        /// </summary>
        [STAThread]
        static void Main()
        {
            LoginInfo loginInfo = new LoginInfo();
            loginInfo.Retrieve();

            IxlaNexSession ixlaNex = new IxlaNexSession(loginInfo.CxnInfo("SimpleAlertGUI", typeof(Program).Assembly.GetName().Version.ToString()), (IEventListener)null);

            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            EventHandler<ConnectionStatusChangedEventArgs> onStatus = (s, e) =>
                {
                    if (e.Error != null)
                    {
                        e.CancelRetry = true;
                        error = e.Error;
                    }
                    done.Set();
                };
            ixlaNex.ConnectionStatusChanged += onStatus;
            ixlaNex.Start(null);
            done.WaitOne();
            ixlaNex.ConnectionStatusChanged -= onStatus;

            if (error != null)
            {
                ixlaNex.Stop();
                Application.Run(new MessageBoxWnd("Error", error.Message));
                return;
            }

            new AlertMgrRetrievalWnd(ixlaNex).Show();
            Application.Run();
        }
    }
}
