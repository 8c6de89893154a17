using System.Windows.Forms;
using DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    /// <summary>
    /// This is a demo class for demonstration purpose, and is a placeholder
    /// for writing headline information into a database.
    /// </summary>
    public class DatabaseWriter : IHeadlineHandler
    {
        /// <summary>
        /// Always reports success, so the host treats this stub as ready.
        /// </summary>
        public bool Start()
        {
            return true;
        }

        public bool ShutDown()
        {
            return true;
        }

        /// <summary>
        /// Accepts every batch but stores nothing, whether or not an error is set.
        /// </summary>
        public void HandleHeadlines(object sender, HeadlineEventArgs e)
        {
            if (null != e.Error)
            {
            }
        }
    }
}
