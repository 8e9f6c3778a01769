/*
 * Starts the WPF application as a single instance, sets its culture to Danish, and wires
 * touch-keyboard behaviour for every text and password box. OnStartup claims a named mutex. A
 * later copy sends "SHOW" over a named pipe and exits, or, if nothing answers, kills the older
 * process with the same executable path and takes over. The remaining instance listens on that
 * pipe in a background task and brings its main window forward on request. OnExit cancels the
 * listener and releases the mutex. Focus class handlers pass each focused box to
 * TouchKeyboardService and then show or hide the keyboard.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Pos_dk.Helper;
using Pos_dk.Services.TouchKeyboardService;
using Pos_dk.View;

namespace Pos_dk
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public App()
        {
            // This runs before InitializeComponent so that resources created there already see
            // da-DK. OverrideMetadata on FrameworkElement throws if it is applied twice, so this
            // must run only once per process.
            SetDanishCulture();
            InitializeComponent();
        }

        /// <summary>
        /// Every copy of the program shares these two names, so they must stay identical across
        /// copies for detection and notification to work.
        /// </summary>
        private const string MutexName = "DALVARIO_SingleInstance_Mutex";
        private const string PipeName = "DALVARIO_SingleInstance_Pipe";

        /// <summary>
        /// The mutex is held for the life of the process and released in OnExit. It is owned by the
        /// thread that created it.
        /// </summary>
        private static Mutex _mutex;

        private CancellationTokenSource _pipeCancellation;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // initiallyOwned is true, but ownership is granted only when createdNew comes back
            // true; otherwise another process already holds the name.
            _mutex = new Mutex(true, MutexName, out createdNew);

            if (!createdNew)
            {
                // Another instance already exists - notify it through the pipe
                if (NotifyExistingInstance())
                {
                    // Bring existing instance to foreground (handled by existing instance through pipe logic)
                    Shutdown();
                    // Shutdown only queues the exit, so this return is what stops the pipe server,
                    // the window and the focus handlers below from being set up.
                    return;
                }
                else
                {
                    // Existing instance didn't respond, kill it and take over
                    KillPreviousInstance();

                    // Release and retry mutex
                    _mutex?.Dispose();
                    // Once the old process has ended and this handle has been disposed, no handle
                    // refers to the name any more, so the mutex can be created afresh and owned.
                    _mutex = new Mutex(true, MutexName, out createdNew);
                }
            }

            base.OnStartup(e);

            DisableWPFTabletSupport();

            // With this mode, closing Master ends the application and leads to OnExit.
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            DispatcherUnhandledException += App_DispatcherUnhandledException;

            _pipeCancellation = new CancellationTokenSource();
            // The listener starts before the window exists, so a "SHOW" that arrives this early is
            // ignored because MainWindow is still null.
            StartPipeServer(_pipeCancellation.Token);

            // This call is not awaited. StartupAsync contains no await, so it runs to completion
            // here, and its own catch handles any failure to create the window.
            StartupAsync(e);

            // Class handlers fire for every TextBox and PasswordBox in the application, including
            // derived types, without wiring each control; they are registered once per process.
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotFocusEvent, new RoutedEventHandler(TextBox_GotFocus));
            EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.GotFocusEvent, new RoutedEventHandler(PasswordBox_GotFocus));

        }

        private async Task StartupAsync(StartupEventArgs e)
        {
            try
            {
                if (MainWindow == null)
                {
                    Master mainWindow = new Master();
                    MainWindow = mainWindow;
                    mainWindow.Show();
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom("Startup failed: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                Shutdown();
            }
        }

        /// <summary>
        /// Has the signature of an Exit handler. A failed settings save is shown in a dialog
        /// instead of propagating during shutdown.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                Pos_dk.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // InvalidOperationExceptions whose message mentions LayoutTransform are swallowed
            // silently. Every other UI-thread exception is shown and also marked handled, so the
            // application keeps running. Exceptions on background tasks, such as the pipe server,
            // do not reach this handler.
            if (e.Exception is InvalidOperationException && e.Exception.Message.Contains("LayoutTransform"))
            {
                // Suppress this specific exception
                e.Handled = true;
                return;
            }

            // For other exceptions, show a message
            new MessageBoxCustom($"An unhandled exception occurred: {e.Exception.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog();
            e.Handled = true;
        }

        /// <summary>
        /// Sets da-DK for thread cultures and also, through the FrameworkElement.Language metadata,
        /// for WPF bindings, which otherwise format with en-US regardless of CurrentCulture.
        /// </summary>
        private static void SetDanishCulture()
        {
            // Culture string for Danish in Denmark is "da-DK"
            CultureInfo danishCulture = CultureInfo.GetCultureInfo("da-DK");

            // These defaults apply to threads that have not set their own culture, including
            // threads created later. The current thread already exists, so it is set directly
            // below. With da-DK, 1234.5 formats as "1.234,5".
            CultureInfo.DefaultThreadCurrentCulture = danishCulture;
            CultureInfo.DefaultThreadCurrentUICulture = danishCulture;

            Thread.CurrentThread.CurrentCulture = danishCulture;
            Thread.CurrentThread.CurrentUICulture = danishCulture;

            // For WPF applications, it's common to also set the FrameworkElement's Language property
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(danishCulture.IetfLanguageTag))
            );
        }

        /// <summary>
        /// Kills every other process with the same name as this one, waiting up to 2 s for each,
        /// and ignores all errors. Unlike KillPreviousInstance, it does not compare executable
        /// paths.
        /// </summary>
        private void KillPreviousInstanceOld()
        {
            try
            {
                Process current = Process.GetCurrentProcess();
                foreach (var proc in Process.GetProcessesByName(current.ProcessName)
                                             .Where(p => p.Id != current.Id)
                                             .ToList())
                {
                    try
                    {
                        proc.Kill();
                        proc.WaitForExit(2000);
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void KillPreviousInstance()
        {
            try
            {
                var current = Process.GetCurrentProcess();
                // Compared below without regard to case, so copies installed in another folder are
                // left running.
                string currentExePath = current.MainModule?.FileName ?? "";

                foreach (var proc in Process.GetProcessesByName(current.ProcessName)
                                            .Where(p => p.Id != current.Id)
                                            .ToList())
                {
                    try
                    {
                        // Only kill processes from the exact same EXE path
                        if (!string.Equals(proc.MainModule?.FileName ?? "", currentExePath, StringComparison.OrdinalIgnoreCase))
                            continue;

                        proc.Kill();
                        // Waits up to 3 s so the old process has ended, and its mutex handle has
                        // closed, before OnStartup recreates the mutex.
                        proc.WaitForExit(3000);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends "SHOW" once and reports nothing back; any failure is swallowed.
        /// </summary>
        private void NotifyExistingInstanceOld()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    client.Connect(1000); // Wait up to 1 second
                    using (var writer = new StreamWriter(client) { AutoFlush = true })
                    {
                        writer.WriteLine("SHOW");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// True means a listener accepted the connection within 1 s and the line was written, not
        /// that the window was actually shown. No server, a timeout or a write error all give
        /// false, which makes OnStartup kill the other process.
        /// </summary>
        private bool NotifyExistingInstance()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    client.Connect(1000); // Wait up to 1 second
                    using (var writer = new StreamWriter(client) { AutoFlush = true })
                    {
                        writer.WriteLine("SHOW");
                        return true; // Existing instance is alive and responding
                    }
                }
            }
            catch
            {
                return false; // No instance or no response
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Stops the pipe listener. A pending WaitForConnectionAsync ends with
            // OperationCanceledException, which breaks its loop.
            _pipeCancellation?.Cancel();

            if (_mutex != null)
            {
                // ReleaseMutex throws when this thread does not own the mutex, so that failure is
                // ignored and the handle is still disposed.
                try { _mutex.ReleaseMutex(); } catch { }
                _mutex.Dispose();
                _mutex = null;
            }

            base.OnExit(e);
        }

        private void StartPipeServer(CancellationToken cancellationToken)
        {
            Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Each pass creates one inbound pipe limited to a single server instance,
                        // accepts one client, reads one line and disposes the pipe before
                        // listening again. Asynchronous mode lets the wait respond to the
                        // cancellation token.
                        using (var server = new NamedPipeServerStream(
                            PipeName,
                            PipeDirection.In,
                            1,
                            PipeTransmissionMode.Byte,
                            PipeOptions.Asynchronous))
                        {
                            await server.WaitForConnectionAsync(cancellationToken);

                            using (var reader = new StreamReader(server))
                            {
                                string message = await reader.ReadLineAsync();
                                // Only the exact line "SHOW" does anything; any other text, or a
                                // closed connection that reads as null, is ignored.
                                if (message == "SHOW")
                                {
                                    // Bring window to the front if second instance tried to launch
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        if (MainWindow != null)
                                        {
                                            if (MainWindow.WindowState == WindowState.Minimized)
                                                MainWindow.WindowState = WindowState.Normal;

                                            if (!MainWindow.IsVisible)
                                                MainWindow.Show();

                                            MainWindow.Activate();

                                            // Force foreground for a short time
                                            MainWindow.Topmost = true;
                                            MainWindow.Topmost = false;

                                            MainWindow.Focus();
                                        }
                                    });
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break; // Exit loop when cancellation is requested
                    }
                    catch
                    {
                        // Ignore errors and continue listening
                    }
                }
            }, cancellationToken);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs for every TextBox focus in the application, through the class handler
            // registered in OnStartup.
            if (sender is not TextBox textBox) return;

            // Always track the last focused text control
            TouchKeyboardService.SetTarget(textBox);

            // Per-control disable -> never show keyboard for this control
            if (TouchKeyboardOptions.GetIsDisabled(textBox))
            {
                TouchKeyboardService.HideKeyboard();
                return;
            }

            // This is false when CompanyInfo or Computer is null. When it is false nothing is
            // shown or hidden, so a keyboard that is already open stays as it is.
            bool enableTouchKeyboard = GlobalInfo.CompanyInfo?.Computer?.IsEnableTouchKeyboard == true;
            if (enableTouchKeyboard)
            {
                TouchKeyboardService.ShowKeyboard();
            }
        }


        /// <summary>
        /// Follows the same rules as TextBox_GotFocus: the target is always updated, a per-control
        /// disable hides the keyboard, and the company flag decides whether it is shown.
        /// </summary>
        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox) return;

            // Always track the last focused password control
            TouchKeyboardService.SetTarget(passwordBox);

            // Per-control disable -> never show keyboard for this control
            if (TouchKeyboardOptions.GetIsDisabled(passwordBox))
            {
                TouchKeyboardService.HideKeyboard();
                return;
            }

            bool enableTouchKeyboard = GlobalInfo.CompanyInfo?.Computer?.IsEnableTouchKeyboard == true;
            if (enableTouchKeyboard)
            {
                TouchKeyboardService.ShowKeyboard();
            }
        }

        /// <summary>
        /// Uses reflection on non-public WPF members. Each TabletDevice is disposed, then
        /// StylusLogic.OnTabletRemoved is called for each remaining index. If the private Dispose
        /// is not found, GetMethod returns null and the ?. skips the call.
        /// </summary>
        private void DisableWPFTabletSupport()
        {
            // remove Tablet hooks
            Tablet.TabletDevices.Cast<TabletDevice>().ToList()
                .ForEach(device =>
                            typeof(TabletDevice).GetMethod("Dispose"
                                    , BindingFlags.Instance | BindingFlags.NonPublic)
                                ?.Invoke(device, null));

            // remove Stylus Plugins
            TabletDeviceCollection devices = Tablet.TabletDevices;
            // The device collection is read again after disposal; with no devices left there is
            // nothing to remove.
            if (devices.Count == 0) return;
            object stylusLogic = typeof(InputManager).InvokeMember("StylusLogic",
                                            BindingFlags.NonPublic |
                                            BindingFlags.GetProperty |
                                            BindingFlags.Instance,
                                            null, InputManager.Current, null);

            if (stylusLogic == null) return;

            Type type = stylusLogic.GetType();
            // Indices run from last to first so that each removal leaves the lower indices valid.
            // With 2 devices, the calls are OnTabletRemoved(1) and then OnTabletRemoved(0).
            for (int i = devices.Count - 1; i >= 0; i--)
            {
                type.InvokeMember("OnTabletRemoved",
                    BindingFlags.NonPublic |
                    BindingFlags.Instance |
                    BindingFlags.InvokeMethod,
                    null, stylusLogic, new object[] { (uint)i });
            }
        }

        /// <summary>
        /// Treats update.lock in a fixed folder as a flag that holds a timestamp. A lock written at
        /// 10:00 and read at 10:03 is still valid, so true is returned. At 10:05, or when the text
        /// does not parse, the file is deleted and false is returned. Any I/O exception also gives
        /// false.
        /// </summary>
        private bool IsUpdateInProgress()
        {
            string lockFile = Path.Combine("C:\\evmebexpos", "update.lock");

            if (!File.Exists(lockFile))
                return false;

            try
            {
                // Check how old the lock is
                if (DateTime.TryParse(File.ReadAllText(lockFile), null, DateTimeStyles.RoundtripKind, out DateTime lockTime))
                {
                    if ((DateTime.Now - lockTime) < TimeSpan.FromMinutes(4))
                    {
                        return true; // Lock is valid
                    }
                }

                // Lock is stale or invalid - delete and allow new instance
                File.Delete(lockFile);
                return false;
            }
            catch
            {
                // If there's any issue, assume no update
                return false;
            }
        }
    }
}
