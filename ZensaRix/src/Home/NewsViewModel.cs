/*
 * Exposes a command that passes a string to the operating system shell so news views can open
 * links. Both constructors do nothing but create that command.
 */
using Yummy.App;
using Yummy.Types;
using Prism.Commands;
using System.Diagnostics;

namespace ZensaRix.Home
{
    public class NewsViewModel : BindableBase
    {
        private readonly FarmAppSettings farmApp;
        private readonly IAppConfig localConfig;

        public NewsViewModel()
        {
            LaunchUrlCommand = new DelegateCommand<string>(ExecuteLaunchUrl);
        }

        public NewsViewModel(FarmAppSettings farmApp, IAppConfig localConfig)
        {
            LaunchUrlCommand = new DelegateCommand<string>(ExecuteLaunchUrl);
        }

        public DelegateCommand<string> LaunchUrlCommand { get; private set; }

        private void ExecuteLaunchUrl(string url)
        {
            // UseShellExecute = true makes Process.Start open the URL with the default handler.
            // With false, which is the default on .NET Core, it would try to run the string as an
            // executable.
            Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
    }
}
