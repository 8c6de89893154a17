/*
 * Passed to the CreateMessageContextAsync callback: either the new context with a null Error, or a
 * null context with an OutOfCommChannelException.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    internal class CreateMessageContextEventArgs : EventArgs
    {
        public CreateMessageContextEventArgs(IMessageContext ctx, Exception ex)
        {
            MessageCxt = ctx;
            Error = ex;
        }

        public IMessageContext MessageCxt { get; private set; }

        public Exception Error { get; private set; }
    }
}
