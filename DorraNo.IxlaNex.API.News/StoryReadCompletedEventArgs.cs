using System;

namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// Defines an event that holds the outcome of the story read operation.
	/// </summary>
	public class StoryReadCompletedEventArgs : EventArgs
	{
		#region Members
		private Exception m_Error;
		private bool m_Cancelled;
		private string m_Content;
		private string m_ResourceID;
		private object m_UserToken;
		private bool m_Begin;
		private bool m_End;
		#endregion

		#region Interfaces
		/// <summary>
		/// Begin and End mark the first and last parts of a story delivered across several events;
		/// a single-part story may set both.
		/// </summary>
		internal StoryReadCompletedEventArgs(Exception error, bool cancelled, string content, string resourceID, bool begin, bool end, object usertoken)
		{
			m_Error = error;
			m_Cancelled = cancelled;
			m_Content = content;
			m_ResourceID = resourceID;
			m_UserToken = usertoken;
			m_Begin = begin;
			m_End = end;
		}


		/// <summary>
		/// Gets a value indicating whether the operation encountered any error.
		/// </summary>
		public Exception Error
		{
			get { return m_Error; }
		}


		/// <summary>
		/// Gets a value indicating whether the operation is cancelled.
		/// </summary>
		public bool Cancelled
		{
			// Content is only meaningful when Error is null and Cancelled is false.
			get { return m_Cancelled; }
		}


		/// <summary>
		/// Gets the content returned by the story read operation.
		/// </summary>
		public string Content
		{
			get { return m_Content; }
		}


		/// <summary>
		/// Gets the resource identity.
		/// </summary>
		public string ResourceID
		{
			get { return m_ResourceID; }
		}


		/// <summary>
		/// Gets a value indicating whether this is the beginning of the story (set by user or
		/// by the system).
		/// </summary>
		public bool Begin
		{
			get { return m_Begin; }
		}


		/// <summary>
		/// Gets a value indicating whether this is end of the story.
		/// </summary>
		public bool End
		{
			get { return m_End; }
		}


		/// <summary>
		/// Gets the user token.
		/// </summary>
		public Object UserToken
		{
			get { return m_UserToken; }
		}
		#endregion
	}
}
