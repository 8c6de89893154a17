/*
 * Starts the SimpleAlertGUI sample through WindowsStart.Run, with an AlertMgrRetrievalWnd as its
 * first window.
 */
using System;
using DorraNo.IxlaNex.SDK.Samples.Shared;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleAlertGUI
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            WindowsStart.Run("SimpleAlertGUI", session => new AlertMgrRetrievalWnd(session));
        }
    }
}
