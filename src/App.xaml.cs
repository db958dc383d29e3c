/*
 * Catches any exception the WPF dispatcher would otherwise leave unhandled, shows it in a modal
 * ExceptionWindow, then marks it handled so the application keeps running.
 */
namespace Lantavel.EpicSnapr
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(
            object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var ew = new ExceptionWindow(e.Exception);

            ew.ShowDialog();

            e.Handled = true;
        }
    }
}
