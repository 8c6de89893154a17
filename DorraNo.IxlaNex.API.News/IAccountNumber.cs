/*
 * Exposes an account number and whether it counts as valid.
 */
namespace DorraNo.IxlaNex.API.News
{
    internal interface IAccountNumber
    {
        int AccountNumber { get; }
        bool IsAccountNumberValid(out int acct);
        bool IsAccountNumberValid();
    }
}
