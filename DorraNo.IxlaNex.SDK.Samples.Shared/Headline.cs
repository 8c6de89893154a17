/*
 * Wraps one IHeadline and exposes its fields as strings for display. Every member reads from the
 * wrapped headline at call time, so later changes to it show through.
 */
using DorraNo.IxlaNex.API.News;
namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	public class Headline {
		IHeadline m_HL;
		/// <summary>
		/// Parse only stores the reference and does not check it, so a null headline makes every
		/// later member throw NullReferenceException.
		/// </summary>
		public static Headline Parse( IHeadline hl ) 
			=> new Headline {
										  m_HL = hl
									  };

		/// <summary>
		/// Gives the date, a space, then the 24-hour hour and minute, with seconds dropped;
		/// DisplayDate uses the same format.
		/// </summary>
		public string PublishDate => m_HL.PublishedDateTime.ToString("yyyy-MM-dd ") + m_HL.PublishedDateTime.ToString("HH:mm");
		public string DisplayDate => m_HL.DisplayDateTime.ToString("yyyy-MM-dd ") + m_HL.DisplayDateTime.ToString("HH:mm");

		public string Relevance   => m_HL.Relevance.ToString();

		public string HeadlineText      => m_HL.HeadlineText;
		public string WireCode          => m_HL.WireCode;
		public string WireDescription   => m_HL.WireDescription;
		public string RID()         	{ return m_HL.ResourceID; }
		public string Synopsis()    	{ return m_HL.Synopsis; }
		public string Tickers()     	{ return m_HL.ExchangeTickerSymbols; }
		public string ValuedTickers()  	{ return m_HL.ValuedExchangeTickerSymbols; }
		public string Metadata()    	{ return m_HL.StoryCodes; }
		public string ValuedMetadata()	{ return m_HL.ValuedStoryCodes; }
	}
}
