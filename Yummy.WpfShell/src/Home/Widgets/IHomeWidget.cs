namespace Yummy.WpfShell.Home.Widgets
{
    /// <summary>
    /// A widget shown on the home screen; HomeViewModel only holds them.
    /// </summary>
    public interface IHomeWidget
    {
    }
}
