namespace DorraNo.IxlaNex.API.News
{
    using System;

    public interface IAlert
    {
        void IncludeWireCodes(string wireCodes);
        void ExcludeWireCodes(string wireCodes);

        // Provides a convenient access to the state of include.
        bool Include { get; }

        // The wire code on the IAccountInfo.EntitledWire that this alert object is to scan.
        // The string shall be a semicolon (";") joined string of the combinations of +/- (to denote include/exclude) and one of the wire codes the account is entitled to.
        //  E.g:  "-RGN;+CPN;+CPT;+AZN"
        string WireCodes { get; }

        /* Indicates if this alert shall backfill on re-Submit operation.
         * Default - false. */
        bool BackFillEnabled { get; set; }

        /* This boolean value indicates if a story will be delivered regardless of what its subject codes are or if it
            * will only be delivered if it contains the topic codes that the user is interested in. A value of true indicate
            * that all stories should be sent to the user, the value of false indicates that only those stories containing
            * the user's topic codes of interest should be delivered. */
        bool ShowAll { get; set; }

        /* This boolean value indicates the HLine/Topic_Codes relationship to be used when filtering stories. When set true
            * only those stories with an H-Line code will be retrieved from the stories database. Conversely, setting it to
            * false indicates that both H-Line stories and non H-Line stories are retrieved. */
        bool HLineTagOnly { get; set; }

        /* This boolean determines whether only H-Lines (true) or only non H-Lines (false) are received 
            * BELOWTHETHRESHOLD(Interest level). */
        bool SuppressHLineOnly { get; set; }

        /* This boolean suppresses temporary stories from being retrieved from the stories database. Set this value to
            * true to filter out temporary stories. */
        bool SuppressTempStories { get; set; }

        /* Meta data for a story may be obtained by setting this field. Only one meta data object is available at a time.
            If more than one meta data object is desired, the client must make another alert object with the alternate
            meta data. */
        MetaDataType MetaData { get; set; }

        /* This unsigned integer is the arbitrary interest threshold for the client application and the news server to
            * enforce. Stories with Interest Level greater than or equal to this threshold are normally forwarded to client.
            * If HLineTagOnly is true, only those stories with line is sent to client, otherwise, only those stories
            * with line is suppressed */
        uint IntersetLevel { get; set; }

        /* This WildCardString specifies a filter to further restrict the stories meeting the codes and other filter
            * criteria established by the other fields of the DataRequest message. Any story that does not satisfy this
            * specified WildCardString will not be sent to the client. This filter is case insensitive. */
        string FilterString { get; set; }

        /* Specifies how well the user interest code list must match the story's subject code list. Value 0 and 1 behave
            * the same way, which indicate to the AMC server that any one of the multiple codes in the story matches a user
            * interest code on the user's interest code list. The higher the Relevance value, the greater the percentage
            * of the story codes that need to match one of the user codes on the user's interest code list. */
        int Relevance { get; set; }

        /* A string that is the client-application-assigned identifier of this instance. The UID shall not be
         * empty or more than 64 bytes in length. 
         * Once this alert is active, UID could not be changed anymore. */
        string UID { get; set; }


        /* <summary>
            Deletes this alert object from the AMC.
            Causes the DeleteCompleted event to be raised when the operation is complete.
          </summary> */
        void DeleteAsync(object userToken);
        void DeleteAsync(object userToken, EventHandler<DeleteCompletedEventArgs> callback);
        event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;

        /* <summary>
            Save the current settings of this alert object to the AMC. 
          </summary> */
        void UpdateAsync(object userToken);
        void UpdateAsync(object userToken, EventHandler<UpdateCompletedEventArgs> callback);
        event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;

        /* <summary>
            Suspend this alert object on the AMC. Causes the SuspendCompleted event to be raised when the operation is complete.
            State becomes Inactive without StateChanged being raised.
          </summary> */
        void SuspendAsync(object userToken);
        void SuspendAsync(object userToken, EventHandler<SuspendCompletedEventArgs> callback);
        event EventHandler<SuspendCompletedEventArgs> SuspendCompleted;


        /* <summary>
            Enables streaming of content for this alert while maintaining an ongoing subscription to the content signaled by this alert.
            Returns immediately, StateChanged event will be raised when the operation completes.
          </summary> */
        void StartStreamingAsync(object userToken);

        /* <summary>
            First UpdateAsync, then start streaming.
          </summary> */
        void UpdateAndStartStreamingAsync(object userToken);

        /* <summary>
            Stop streaming for this profile.
          </summary> */
        void StopStreaming();

        /* Fired when an alert that is streaming has content ready. */
        event EventHandler<AlertEventArgs> AlertReady;

        /* Client application specific data. 
         * Set it to any value you intended to be involved in async operation (without user token).
         * The library only stores it; handlers can read it from the sending alert. */
        object Tag { get; set; }


        /* <summary>
             Subscription state of this alert object.
          </summary> */
        AlertState State { get; }

        /* Fired when the transaction state of the alert profile changed, the EventArgs give a detailed reason for the change. */
        event EventHandler<AlertStateChangedEventArgs> StateChanged;
        
        /* <summary>
            Enumerates the state of the current transact on the object. 
          </summary> */
        TransactionState TransactState { get; }

        /* Fired when the transact state changed */
        event EventHandler<TransactionStateChangedEventArgs> TransactStateChanged;


        /* This alert object is Readonly only when retrieved from backfill archives. 
         * You can not change any of the properties of a readonly alert object, except of UID. */
        bool ReadOnly { get; }
    }

    public enum ConnectionMethod
    {
          HttpProxy
        , Direct
    }

    /// <summary>
    /// In ProcessDrainRequest, Active alerts make streaming alerts drain one by one instead of
    /// relying on the global drain.
    /// </summary>
    public enum AlertState
    {
          Active        /* Not yet sent to server or sent */
        , Inactive      /* Suspended. */
        , Streaming
    }
}
