/*
 * Hosts the installer's WPF interface inside the WiX bootstrapper engine and relays the engine's
 * progress to it. OnCreate must run first: it keeps the engine and command, loads the bundle
 * configuration, sets the culture and reads the log path, and the accessor properties throw until
 * then. Run starts a dedicated STA thread that builds the app, window and view model, closes the
 * splash screen and starts detection, then pumps the WPF dispatcher until the app shuts down. When
 * that thread ends, Run reports the shared exit code to the engine through a Quit that can fire
 * only once. The engine callback overrides re-raise their arguments as .NET events for the UI
 * layer.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Pridefen.Installer.BootstrapperApp.Engine;
using Pridefen.Installer.BootstrapperApp.Models;
using Pridefen.Installer.BootstrapperApp.Themes;
using Pridefen.Installer.BootstrapperApp.ViewModels;
using Pridefen.Installer.BootstrapperApp.Views;
using WixToolset.BootstrapperApplicationApi;

namespace Pridefen.Installer.BootstrapperApp
{
    public sealed class PridefenBootstrapperApplication : BootstrapperApplication
    {
        /// <summary>
        /// Engine and command are null until OnCreate stores them.
        /// </summary>
        private IEngine _engineRef;
        private IBootstrapperCommand _commandRef;
        /// <summary>
        /// Captured on the UI thread inside RunUi; OnUi treats null as "no UI thread yet".
        /// </summary>
        private Dispatcher _uiDispatcher;

        private App _app;
        private MainWindow _mainWindow;
        private MainViewModel _mainViewModel;

        private BundleConfiguration _config;
        private EngineEvents _engineEvents;

        /// <summary>
        /// Final result handed to Quit; the public setter lets other code choose it, and the
        /// failure paths set it too.
        /// </summary>
        private int _exitCode;
        /// <summary>
        /// A 0/1 flag changed only through Interlocked.Exchange, so Quit reaches the engine at most
        /// once.
        /// </summary>
        private int _quitCalled;
        /// <summary>
        /// Stays Zero until RunUi creates the native window handle.
        /// </summary>
        private IntPtr _windowHandle = IntPtr.Zero;

        public IEngine Engine
        {
            // Throws instead of returning null, so a call made before OnCreate fails loudly at the
            // call site.
            get { return _engineRef ?? throw new InvalidOperationException("Engine not initialised yet (OnCreate not called)."); }
        }

        public IBootstrapperCommand Command
        {
            get { return _commandRef ?? throw new InvalidOperationException("Command not initialised yet (OnCreate not called)."); }
        }

        public BundleConfiguration Config
        {
            get { return _config ?? throw new InvalidOperationException("BundleConfiguration not initialised yet."); }
        }

        public EngineEvents Events
        {
            get { return _engineEvents ?? throw new InvalidOperationException("EngineEvents not initialised yet."); }
        }

        public int ExitCode
        {
            get { return _exitCode; }
            set { _exitCode = value; }
        }

        public IntPtr WindowHandle
        {
            get { return _windowHandle; }
        }

        public event EventHandler<DetectRelatedBundleEventArgs> RelatedBundleDetected;
        public event EventHandler<DetectCompleteEventArgs> DetectCompleted;
        public event EventHandler<PlanCompleteEventArgs> PlanCompleted;
        public event EventHandler<ApplyBeginEventArgs> ApplyStarted;
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageStarted;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgressed;
        public event EventHandler<ErrorEventArgs> ErrorRaised;
        public event EventHandler<ApplyCompleteEventArgs> ApplyCompleted;

        protected override void OnCreate(CreateEventArgs args)
        {
            base.OnCreate(args);
            _engineRef = args.Engine;
            _commandRef = args.Command;

            _config = BundleConfiguration.Load(args.Engine);
            _engineEvents = new EngineEvents();

            // Setting the DefaultThreadCurrent values as well makes threads created later,
            // including the UI thread started in Run, inherit this culture.
            ApplyCulture(_config.Culture);

            try
            {
                // The variable is checked before it is read, and any exception is swallowed, so a
                // missing log path never stops creation.
                if (args.Engine.ContainsVariable("WixBundleLog"))
                {
                    _engineEvents.LogFilePath = args.Engine.GetVariableString("WixBundleLog");
                }
            }
            catch { }
        }

        protected override void Run()
        {
            try
            {
                // WPF needs an STA thread; the thread is foreground, and Join blocks Run until the
                // dispatcher loop in RunUi has ended.
                var thread = new Thread(RunCore)
                {
                    Name = "PridefenBaUi",
                    IsBackground = false
                };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
            catch (Exception ex)
            {
                FatalLog.Write("BA.Run", ex);
                // The constant is larger than int.MaxValue, so unchecked lets the cast wrap it to
                // a negative int instead of failing to compile.
                _exitCode = unchecked((int)0x80004005);
            }

            // Reached on both success and failure, so the engine is always told to quit.
            QuitEngine(_exitCode);
        }

        private void RunCore()
        {
            try
            {
                RunUi();
            }
            catch (Exception ex)
            {
                FatalLog.Write("BA.RunUi", ex);
                // A non-zero code already set elsewhere is kept rather than overwritten by this
                // generic failure.
                if (_exitCode == 0)
                {
                    _exitCode = unchecked((int)0x80004005);
                }
            }
        }

        private void QuitEngine(int exitCode)
        {
            // Exchange returns the previous value; only the first caller sees 0 and goes on, and
            // every later call returns at once.
            if (Interlocked.Exchange(ref _quitCalled, 1) != 0)
            {
                return;
            }

            try
            {
                // The null check covers a Run that happens without OnCreate having stored an
                // engine.
                _engineRef?.Quit(exitCode);
            }
            catch (Exception ex)
            {
                FatalLog.Write("BA.Quit", ex);
            }
        }

        private void RunUi()
        {
            _app = new App();
            _app.InitializeComponent();
            // CurrentDispatcher belongs to this STA thread, so OnUi later marshals work here from
            // other threads.
            _uiDispatcher = Dispatcher.CurrentDispatcher;

            ThemeManager.ApplyTheme(_app, Config);

            _mainViewModel = new MainViewModel(this, Engine, Command, Config, Events);

            _mainWindow = new MainWindow { DataContext = _mainViewModel };

            var helper = new WindowInteropHelper(_mainWindow);
            // EnsureHandle creates the native handle without showing the window, so WindowHandle
            // is valid even in the display modes where the window never appears.
            _windowHandle = helper.EnsureHandle();

            Engine.CloseSplashScreen();

            // Closing the window shuts the app down, which ends _app.Run below and so lets the UI
            // thread finish.
            _mainWindow.Closed += (s, e) => ShutdownUi();

            // Embedded, None and Passive never show the window and call AutoRun instead; every
            // other display mode shows it.
            switch (Command.Display)
            {
                case Display.Embedded:
                case Display.None:
                case Display.Passive:
                    _mainViewModel.AutoRun();
                    break;
                default:
                    _mainWindow.Show();
                    break;
            }

            // Detection starts before the dispatcher loop runs; its result comes back through
            // DetectCompleted.
            _mainViewModel.Detect();

            // Blocks this thread until Shutdown is called.
            _app.Run();
        }

        /// <summary>
        /// Goes through OnUi so any thread can call it; an exception from Shutdown is ignored.
        /// </summary>
        public void ShutdownUi()
        {
            OnUi(() =>
            {
                try { _app?.Shutdown(); } catch { }
            });
        }

        public void OnUi(Action action)
        {
            // Before RunUi captures a dispatcher, the action runs inline on the calling thread.
            if (_uiDispatcher == null)
            {
                action();
                return;
            }

            if (_uiDispatcher.CheckAccess())
            {
                action();
                return;
            }

            // Once the dispatcher is shutting down, the action is dropped without running.
            if (_uiDispatcher.HasShutdownStarted || _uiDispatcher.HasShutdownFinished)
            {
                return;
            }

            try
            {
                // BeginInvoke only queues the action; the caller does not wait for it to run.
                _uiDispatcher.BeginInvoke(action);
            }
            catch (Exception ex)
            {
                FatalLog.Write("BA.OnUi", ex);
            }
        }

        /// <summary>
        /// Each override calls the base handler and then re-raises the same arguments; handlers run
        /// on whatever thread the engine calls back on, so UI work in them should go through OnUi.
        /// </summary>
        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            base.OnDetectRelatedBundle(args);
            RelatedBundleDetected?.Invoke(this, args);
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            base.OnDetectComplete(args);
            DetectCompleted?.Invoke(this, args);
        }

        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            base.OnPlanComplete(args);
            PlanCompleted?.Invoke(this, args);
        }

        protected override void OnApplyBegin(ApplyBeginEventArgs args)
        {
            base.OnApplyBegin(args);
            ApplyStarted?.Invoke(this, args);
        }

        protected override void OnExecutePackageBegin(ExecutePackageBeginEventArgs args)
        {
            base.OnExecutePackageBegin(args);
            ExecutePackageStarted?.Invoke(this, args);
        }

        protected override void OnExecuteProgress(ExecuteProgressEventArgs args)
        {
            base.OnExecuteProgress(args);
            ExecuteProgressed?.Invoke(this, args);
        }

        protected override void OnError(ErrorEventArgs args)
        {
            base.OnError(args);
            ErrorRaised?.Invoke(this, args);
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            base.OnApplyComplete(args);
            ApplyCompleted?.Invoke(this, args);
        }

        /// <summary>
        /// A blank name is skipped, and an unknown culture name throws inside the try and is
        /// swallowed, leaving the current culture unchanged.
        /// </summary>
        private static void ApplyCulture(string culture)
        {
            if (string.IsNullOrWhiteSpace(culture)) return;
            try
            {
                var ci = new System.Globalization.CultureInfo(culture);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = ci;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = ci;
            }
            catch { }
        }
    }
}
