/*
 * Starts the program: it points the working folder at the program's folder, builds the shared
 * services and starts telemetry. It then sends unhandled exceptions from the UI thread, from other
 * threads and from unobserved tasks to Report, and shows the main window. Report logs the
 * exception, tracks it, and shows an error dialog on the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Client
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Schemas and the gateway's key certificate are found relative to the working folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // This must come first, because Resolve reads the service table that this call fills.
            DependencyResolver.Instance.Initialize();
            DependencyResolver.Instance.Resolve<ITelemetryService>().Initialize();

            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => Report(args.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                // Marks the task's exception as observed, so the runtime treats it as handled.
                args.SetObserved();
                Report(args.Exception);
            };

            new MainWindow().Show();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled keeps the program running after the error is reported.
            e.Handled = true;
            Report(e.Exception);
        }

        private static void Report(Exception exception)
        {
            // ExceptionObject is cast with as, so an object that is not an Exception arrives as
            // null and is dropped.
            if (exception == null)
            {
                return;
            }

            var resolver = DependencyResolver.Instance;
            resolver.Resolve<ILogger>().LogException(exception);
            resolver.Resolve<ITelemetryService>().TrackUnhandledException(exception, null);
            resolver.Resolve<IDispatcher>().Run(() => resolver.Resolve<IDialogService>().ShowError(exception));
        }
    }
}
