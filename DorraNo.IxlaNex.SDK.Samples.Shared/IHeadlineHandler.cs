using System;

namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	/// <summary>
	/// Start and ShutDown return true on failure, not success; callers must test for true to detect
	/// a problem.
	/// </summary>
	public interface IHeadlineHandler {
		/// <summary>
		///		Starts the Headline Handler.
		/// </summary>
		/// <returns>
		///		<b>true</b> if there was a problem starting the
		///		handler; otherwise <b>false</b>.
		/// </returns>
		///
		bool Start();

		/// <summary>
		///		Event handler for receiving headlines.
		/// </summary>
		/// <param name="sender">
		///		The object sending the event.
		///	</param>	
		/// <param name="e">
		///		The event arguments.
		///	</param>
		void HandleHeadlines( Object sender, HeadlineEventArgs e );

		/// <summary>
		///		Shuts down the Headline Handler.
		///	</summary>
		/// <returns>
		///		<b>true</b> if there was a problem shutting 
		///		down the hander; otherwise <b>false</b>.
		///	</returns>
		bool ShutDown();

	}
}
