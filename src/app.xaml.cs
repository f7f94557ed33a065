using System;
using System.Windows;
using System.Diagnostics;

namespace RalveLix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(App_Startup);
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
            var currentProcess = Process.GetCurrentProcess();
            var processName = currentProcess.ProcessName;
            var runningProcesses = Process.GetProcessesByName(processName);
            // Any other process with the same name counts as a running copy. Shutdown is requested
            // from inside the constructor.
            if (runningProcesses.Length > 1)
            {
                Window1.ShowError(string.Format("{0} is already running", processName));
                Application.Current.Shutdown();
            }
        }
        void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after a UI thread
            // exception, so it is only logged.
            e.Handled = true;
            StaticUtil.LogException("Dispatcher_UnhandledException exception", e.Exception);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            StaticUtil.LogException("App_DispatcherUnhandledException exception", e.Exception);
        }
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // This handler cannot prevent the process from terminating. ex is null when the thrown
            // object is not an Exception.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            StaticUtil.LogException("CurrentDomain_UnhandledException exception", ex);
        }
    }
}
