using System;

namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	/// <summary>
	/// Start and ShutDown return true on success; callers attach HandleHeadlines only when Start
	/// returns true.
	/// </summary>
	public interface IHeadlineHandler {
		/// <summary>
		///		Starts the Headline Handler.
		/// </summary>
		/// <returns>
		///		<b>true</b> if the handler started; otherwise
		///		<b>false</b>.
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
		///		<b>true</b> if the handler shut down; otherwise
		///		<b>false</b>.
		///	</returns>
		bool ShutDown();

	}
}
