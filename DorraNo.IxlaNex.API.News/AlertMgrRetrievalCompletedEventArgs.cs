using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// Defines a event that will be generated upon completion of IAlertMgr operation.
	/// </summary>
	public class AlertMgrRetrievalCompletedEventArgs : EventArgs
	{
		#region Members
		private Exception m_Error;
		private List<IAlert> m_Alerts;
		private int m_TotalAllowed;
		private object m_UserToken;
		#endregion

		#region Interfaces
		internal AlertMgrRetrievalCompletedEventArgs(Exception error, List<IAlert> alerts, int totalallowed, object usertoken)
		{
			m_Error = error;
			m_Alerts = alerts;
			m_TotalAllowed = totalallowed;
			m_UserToken = usertoken;
		}


		/// <summary>
		/// Gets a value indicating whether the operation encountered any error.
		/// </summary>
		public Exception Error
		{
			get { return m_Error; }
		}


		/// <summary>
		/// Gets the user token.
		/// </summary>
		public Object UserToken
		{
			get { return m_UserToken; }
		}


		/// <summary>
		/// Gets alerts.
		/// </summary>
		public List<IAlert> Alerts
		{
			get { return m_Alerts; }
		}


		/// <summary>
		/// Gets the number of total alerts that are available.
		/// </summary>
		public int TotalAllowed
		{
			get { return m_TotalAllowed; }
		}


		/// <summary>
		/// Gets the number of available alerts that are available.
		/// </summary>
		public int TotalAvailable
		{
			// May go negative if more alerts are in use than allowed, e.g. 5 allowed and 7 in use
			// gives -2.
			get { return TotalAllowed - TotalInUse; }
		}


		/// <summary>
		/// Gets the number of alerts that are already in use
		/// </summary>
		public int TotalInUse
		{
			// Throws if the event was built with a null alert list, as happens with any count
			// property here.
			get { return m_Alerts.Count; }
		}


		/// <summary>
		/// Gets a value indicating whether no alert is in use. In other words, all alerts are available.
		/// </summary>
		public bool AllAllowedAvailable
		{
			// Zero allowed always reads as false here, even though no alert is in use.
			get { return (TotalAllowed != 0) && (0 == TotalInUse); }
		}


		/// <summary>
		/// Gets a value indicating whether any alert is available.
		/// </summary>
		public bool AnyAvailable
		{
			// Positive, so more alerts in use than allowed reads as none available.
			get { return (TotalAllowed != 0) && (0 < TotalAvailable); }
		}
		#endregion
	}
}
