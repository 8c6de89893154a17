using DorraNo.IxlaNex.API.News;
using System;
using System.Threading;
using System.Windows.Forms;
using NDPowerUI = DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleTabs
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
			NDPowerUI.LoginInfo loginInfo = new NDPowerUI.LoginInfo();
			loginInfo.Retrieve();

			IxlaNexSession ixlaNex = new IxlaNexSession(loginInfo.CxnInfo("SimpleTabs", typeof(Program).Assembly.GetName().Version.ToString()), (IEventListener)null);

			ManualResetEvent done = new ManualResetEvent(false);
			Exception error = null;
			EventHandler<ConnectionStatusChangedEventArgs> onStatus = delegate (object s, ConnectionStatusChangedEventArgs e)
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
				Application.Run(new NDPowerUI.MessageBoxWnd("Error", error.Message));
				return;
			}

			new AlertMgrRetrievalWnd(ixlaNex).Show();
			Application.Run();
		}
	}
}
