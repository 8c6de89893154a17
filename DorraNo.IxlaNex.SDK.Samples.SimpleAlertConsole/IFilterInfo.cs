/*
 * Contract for loading a filter string and exposing it afterwards.
 */
namespace DorraNo.IxlaNex.SDK.Samples.SimpleAlertConsole
{
  interface IFilterInfo
  {
    #region Properties
    string FilterString { get; set; }
    #endregion

    #region Methods
    void Retrieve();
    #endregion
  }
}
