/*
 * Holds the wire trees that the login reply builds. WireInfo is a node with fixed descriptive
 * strings, a children list and a free Tag, and WireSources copies or searches lists of such nodes.
 * The Clone in WireInfo and the Clone in WireSources call each other, copying a node and then its
 * children, so a copied tree shares no WireInfo object with the original. ITopicCode and
 * IServerInfo declare the topic-code tree and the server settings that come with the wires.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// A wire, or a service of a wire, in which case it stands among its wire's Children.
    /// </summary>
    public interface IWireInfo
    {
        string Code { get; }
        string Description { get; }
        string ProviderName { get; }
        string ServiceName { get; }
        string DisplayCode { get; }
        string ExtDisplayCode { get; }
        bool HasChildren { get; }
        List<IWireInfo> Children { get; }
        object Tag { get; set; }
    }

    internal class WireInfo : IWireInfo
    {
        /// <summary>
        /// Children returns this list itself, not a copy, so adding to it, as tree building does,
        /// changes the node.
        /// </summary>
        private List<IWireInfo> m_Children = new List<IWireInfo>();

        public WireInfo(string code, string description, string providerName, string serviceName,
            string displayCode, string extDisplayCode)
        {
            Code = code;
            Description = description;
            ProviderName = providerName;
            ServiceName = serviceName;
            DisplayCode = displayCode;
            ExtDisplayCode = extDisplayCode;
        }

        public string Code { get; private set; }
        public string Description { get; private set; }
        public string ProviderName { get; private set; }
        public string ServiceName { get; private set; }
        public string DisplayCode { get; private set; }
        public string ExtDisplayCode { get; private set; }
        public bool HasChildren { get { return m_Children.Count > 0; } }
        public List<IWireInfo> Children { get { return m_Children; } }
        /// <summary>
        /// Free for the caller's use; Clone copies the reference, so a clone and its original share
        /// one Tag object.
        /// </summary>
        public object Tag { get; set; }

        public WireInfo Clone()
        {
            // MemberwiseClone copies the strings and Tag by reference; only the children list is
            // then replaced with a deep copy.
            WireInfo clone = (WireInfo)MemberwiseClone();
            clone.m_Children = WireSources.Clone(m_Children);
            return clone;
        }
    }

    public static class WireSources
    {
        /// <summary>
        /// A deep copy: the wires and their services are new objects.
        /// </summary>
        public static List<IWireInfo> Clone(List<IWireInfo> wires)
        {
            // Each entry is cast to WireInfo, so the list may hold only WireInfo nodes; any other
            // IWireInfo throws InvalidCastException.
            return wires.ConvertAll(delegate(IWireInfo w) { return (IWireInfo)((WireInfo)w).Clone(); });
        }

        /// <summary>
        /// Finds a wire, or a service of one, by its code.
        /// </summary>
        public static bool FindWireInfo(List<IWireInfo> wires, string code, out IWireInfo wireInfo)
        {
            // Depth first: a wire is checked, then all its services, before the next wire. The
            // first match in that order is returned, and the string comparison is ordinal and
            // case-sensitive.
            foreach (IWireInfo wire in wires)
            {
                if (wire.Code == code)
                {
                    wireInfo = wire;
                    return true;
                }
                if (FindWireInfo(wire.Children, code, out wireInfo))
                {
                    return true;
                }
            }
            wireInfo = null;
            return false;
        }
    }

    public interface ITopicCode
    {
        string Code { get; }
        string Description { get; }
        bool HasChildren { get; }
        List<ITopicCode> Children { get; }
        ITopicCode Clone();
        object Tag { get; set; }
    }

    public interface IServerInfo : ICloneable
    {
        int FilterMaxLength { get; }
        int HistoricalDepth { get; }
        string ServerTimeZoneName { get; }
        List<IWireInfo> AllWires { get; }
        List<ITopicCode> AllCodes { get; }
    }
}
