/*
 * Starts the SimpleTabs sample through WindowsStart.Run, opening an AlertMgrRetrievalWnd on the
 * connected session.
 */
using System;
using NDPowerUI = DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleTabs
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			NDPowerUI.WindowsStart.Run("SimpleTabs", session => new AlertMgrRetrievalWnd(session));
		}
	}
}
