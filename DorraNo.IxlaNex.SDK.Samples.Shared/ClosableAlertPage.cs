/*
 * Turns the alert page's close click into a MustClose event, sent with null event arguments;
 * nothing is raised when no handler is attached.
 */
using System;

namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
	public class ClosableAlertPage : AlertPage, IClosable {
		protected override void OnCloseClick() {
			if ( MustClose != null ) MustClose( this, null );
		}
		public event EventHandler MustClose;
	}
}
