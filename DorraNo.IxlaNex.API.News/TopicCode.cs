/*
 * A node in a tree of topic codes holding a code, a description, a caller-owned Tag and a child
 * list that callers can add to directly through Children.
 */
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    internal class TopicCode : ITopicCode
    {
        private string m_Code;
        private string m_Description;
        private List<ITopicCode> m_Children = new List<ITopicCode>();
        private object m_Tag = null;

        public TopicCode(string code, string description)
        {
            m_Code = code;
            m_Description = description;
        }

        public string Code
        {
            get { return m_Code; }
            internal set { m_Code = value; }
        }
        public string Description
        {
            get { return m_Description; }
            internal set { m_Description = value; }
        }
        public bool HasChildren
        {
            get
            {
                return (m_Children.Count > 0);
            }
        }
        public List<ITopicCode> Children
        {
            get { return m_Children; }
        }
        /// <summary>
        /// MemberwiseClone copies the code, description and Tag reference; the child list is then
        /// replaced by a new list of cloned children, so the clone's tree can change without
        /// touching the original while the Tag object stays shared.
        /// </summary>
        public ITopicCode Clone()
        {
            TopicCode clone = (TopicCode)MemberwiseClone();
            clone.m_Children = new List<ITopicCode>();
            foreach (var child in m_Children)
            {
                clone.Children.Add(child.Clone());
            }
            return clone;
        }

        public object Tag { get { return m_Tag; } set { m_Tag = value; } }
    }
}
