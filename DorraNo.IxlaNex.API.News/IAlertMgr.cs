using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// The account's stored alert profiles. RetrieveAsync must complete before alerts can be
    /// created, since it learns the quota.
    /// </summary>
    public interface IAlertMgr
    {
        bool UIDInUse(string uid);
        List<IAlert> GetAlertObjects();
        IAlert GetAlertObjectByUID(string uid);
        IAlert CreateAlertObject(string uid);
        int TotalAllowed { get; }
        bool AnyAvailable { get; }
        void RetrieveAsync(object userToken);
        void RetrieveAsync(object userToken, EventHandler<AlertMgrRetrievalCompletedEventArgs> callback);
        event EventHandler<AlertMgrRetrievalCompletedEventArgs> Completed;
        bool BackFillOnResubmit { get; set; }
        bool AutoResubmitOnReconnect { get; set; }
    }

    internal class AlertUidValidatingEventArgs : EventArgs
    {
        public AlertUidValidatingEventArgs(string uid)
        {
            Uid = uid;
        }

        public string Uid { get; private set; }

        public bool InUse { get; set; }
    }

    public enum TransactionState
    {
        None,
        Deleting,
        Updating,
        Suspending
    }

    /// <summary>
    /// The metadata sent with each headline.
    /// </summary>
    public enum MetaDataType
    {
        None = 0,
        CodesOnly = 1,
        TickerOnly = 2,
        TickersAndCodes = 3
    }
}
