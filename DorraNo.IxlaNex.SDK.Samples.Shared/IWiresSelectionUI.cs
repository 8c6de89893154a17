/*
 * Exposes a UI's wire code choices: included codes, excluded codes, and whether all wires are
 * included.
 */
namespace DorraNo.IxlaNex.SDK.Samples.Shared {
	public interface IWiresSelectionUI {
		bool   AllWiresIncluded  {get;}
		string IncludedWireCodes {get;set;}
		string ExcludedWireCodes {get;set;}
	}
}
