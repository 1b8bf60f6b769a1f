namespace MelvoRio.CantWaitToLearn.Accounts
{
    /// <summary>
    /// Declares no members.
    /// </summary>
    public interface IAccountsController
    {
    }
}
