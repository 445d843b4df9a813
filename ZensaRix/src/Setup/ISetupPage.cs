/*
 * Setup page contract whose only member is an asynchronous load.
 */
namespace ZensaRix.Setup;

public interface ISetupPage
{
    Task LoadAsync();
}
