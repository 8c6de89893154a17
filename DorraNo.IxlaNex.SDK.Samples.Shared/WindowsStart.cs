using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
	/// <summary>
	/// The start of the WinForms samples: connects with LoginInfo.txt, then shows the program's
	/// first window and runs the message loop, which the windows end with Application.Exit.
	/// </summary>
	public static class WindowsStart
	{
		public static void Run(string productName, Func<IxlaNexSession, Form> firstWindow)
		{
			LoginInfo loginInfo = new LoginInfo();
			loginInfo.Retrieve();

			string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
			IxlaNexSession ixlaNex = new IxlaNexSession(loginInfo.CxnInfo(productName, version), (IEventListener)null);

			// On an error the retry is cancelled, the message shown and the program ends.
			ManualResetEvent done = new ManualResetEvent(false);
			Exception error = null;
			EventHandler<ConnectionStatusChangedEventArgs> onStatus = delegate(object s, ConnectionStatusChangedEventArgs e)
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

			firstWindow(ixlaNex).Show();
			Application.Run();
		}
	}
}
