using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    // The session hands these out, but nothing calls any member of them yet: each is the
    // interface and the class with the constructor the session calls.

    public interface IResourceRetrieval { }

    internal class ResourceRetrievalImp : IResourceRetrieval
    {
        public ResourceRetrievalImp(IAccountInfoInternal acctInfo, IEventLogger logger, MessageMgr msgMgr) { }
    }

    public interface ITopStories { }

    internal class TopStoriesImp : ITopStories
    {
        public TopStoriesImp(IAccountInfoInternal acctInfo, IEventLogger logger, List<IWireInfo> entitledWires, MessageMgr msgMgr) { }
    }

    public interface IMultiSymbolSearch { }

    internal class MultiSymbolSearchImp : IMultiSymbolSearch
    {
        public MultiSymbolSearchImp(IxlaNexSession session, IEventLogger logger) { }
    }
}
