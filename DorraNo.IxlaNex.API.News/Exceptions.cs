using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// The session lost, or could not make, its connection; it retries unless told not to.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message) { }
    }

    /// <summary>
    /// The session ended for good: a refused login or a session ended by the server.
    /// </summary>
    public class StoppedException : ConnectionException
    {
        public StoppedException(string message) : base(message) { }
    }

    /// <summary>
    /// An established session dropped.
    /// </summary>
    public class DisconnectedException : ConnectionException
    {
        public DisconnectedException(string message) : base(message) { }
    }

    public class OutOfCommChannelException : Exception
    {
        public OutOfCommChannelException(string message) : base(message) { }
    }

    public class UIDAlreadyInUseException : Exception
    {
        public UIDAlreadyInUseException(string uid) : base("UID already in use: " + uid) { }
    }

    public class OutOfAlertException : Exception
    {
        public OutOfAlertException(string message) : base(message) { }
    }

    public class BusyException : Exception
    {
        public BusyException(string message) : base(message) { }
    }

    public class NotLoggedInException : Exception
    {
        public NotLoggedInException() : base("Not logged in.") { }
    }

    public class ConnectionFailureException : Exception
    {
        public ConnectionFailureException(string message) : base(message) { }
    }

    /// <summary>
    /// The server refused a request; the message is its error text.
    /// </summary>
    public class QueryErrorException : Exception
    {
        public QueryErrorException(string message) : base(message) { }
    }

    public class PropertyReadOnlyException : Exception
    {
        public PropertyReadOnlyException(string message) : base(message) { }
    }
}
