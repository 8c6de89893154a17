using System;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// One message to send; MessageContext stamps its channel ID before framing it.
    /// </summary>
    internal interface IOutboundMessage
    {
        int AccountNumb { get; }
        QuipHeader.QuipPort Port { get; }
        byte HeaderCommand { get; }
        bool SpecialFlag { get; }
        byte[] Payload { get; }
        int ChannelID { set; }
    }

    /// <summary>
    /// One logical channel over the session's connection.
    /// </summary>
    internal interface IMessageContext : IDisposable
    {
        event EventHandler<InboundMessage> NewMessage;
        void SendMessage(IOutboundMessage message);
        void Close();
        object Tag { get; set; }
    }

    /// <summary>
    /// A text command sent for the account; the alert commands, login, ping, search and story
    /// requests all go out this way.
    /// </summary>
    internal class AlertControlMessage : IOutboundMessage
    {
        private IAccountNumber m_AccountNumb;
        private string m_Command;

        public AlertControlMessage(IAccountNumber acctNumber, string command)
        {
            m_AccountNumb = acctNumber;
            m_Command = command;
        }

        /// <summary>
        /// 0 before login, when the account number is not valid yet.
        /// </summary>
        public int AccountNumb
        {
            get { return m_AccountNumb.IsAccountNumberValid() ? m_AccountNumb.AccountNumber : 0; }
        }
        public QuipHeader.QuipPort Port { get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; } }
        public byte HeaderCommand { get { return 0; } }
        public bool SpecialFlag { get { return false; } }
        public byte[] Payload { get { return Encoding.UTF8.GetBytes(m_Command); } }
        public int ChannelID { set { } }
    }

    internal static class APIInfo
    {
        public static string Name { get { return "IxlaNex API News"; } }
        public static string CompanyName { get { return "DorraNo"; } }
    }
}
