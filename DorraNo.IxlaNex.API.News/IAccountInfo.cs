/*
 * Splits the account view into the public IAccountInfo and an internal interface that adds
 * account-number checks, cloning, copying and the unfiltered wire list.
 */
namespace DorraNo.IxlaNex.API.News
{
    using System.Collections.Generic;

    public interface IAccountInfo
    {
        int AccessLevel { get; }
        int DaysToExpire { get; }
        List<IWireInfo> EntitledWires { get; }
    }

    internal interface IAccountInfoInternal : IAccountInfo, IAccountNumber, System.ICloneable 
    {
        void ResetAccountNumber();
        void ShallowCopy(IAccountInfoInternal o);

        List<IWireInfo> EntitledWiresInternal { get; }
    }
}
