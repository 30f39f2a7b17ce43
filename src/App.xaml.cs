using System.Windows;
using SolmeVik.ZenvaNex.DVD.Setup.Patcher.Setup;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The configuration comes first: the session's constructor reads it, and without it
            // the configuration would look for itself through the session.
            Configuration.LoadFromExecutingFolder();

            new MainWindow().Show();
        }
    }
}
