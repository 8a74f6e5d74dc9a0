/*
 * Runs the install wizard for a WiX Burn bundle. It holds the current page, the installation state
 * and the chosen install folder, and it turns user commands into Detect, Plan and Apply calls on
 * the engine. Engine callbacks come through the bootstrapper application object and are marshalled
 * to the UI thread with OnUi, and they move the state forward: DetectCompleted evaluates the
 * upgrade or downgrade scenario and either starts planning or shows a page, PlanCompleted calls
 * Apply, and ApplyCompleted shows the success or failure page. The Polish heading and body texts
 * are computed from IsUpgrade, IsDowngrade and PlannedAction and are refreshed through
 * NotifyPropertyChangedFor. ExitCode is updated along the way and copied to the bootstrapper
 * application when the UI shuts down.
 */
using System;
using System.Diagnostics;
using System.IO;
using Pridefen.Installer.BootstrapperApp.Engine;
using Pridefen.Installer.BootstrapperApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using WixToolset.BootstrapperApplicationApi;

namespace Pridefen.Installer.BootstrapperApp.ViewModels;

/// <summary>
/// Glowny ViewModel UI kreatora. Prowadzi nawigacje miedzy stronami, wystawia
/// komendy do silnika instalacji i agreguje dane zdarzen Burn-a.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Source of every engine event handled below, and also provides UI-thread marshalling, the
    /// window handle for Apply, the exit code slot and UI shutdown.
    /// </summary>
    private readonly PridefenBootstrapperApplication _ba;
    private readonly IEngine _engine;
    private readonly IBootstrapperCommand _command;

    public BundleConfiguration Config { get; }
    public EngineEvents Events { get; }
    /// <summary>
    /// Fixed at construction from the command-line action; PlannedAction starts equal to it but is
    /// replaced each time BeginPlan runs.
    /// </summary>
    public InstallMode Mode { get; }

    /// <summary>
    /// Name of the Burn variable that is read at startup and by HasCommandLineInstallFolder, and
    /// written by ApplyInstallFolder before planning an install.
    /// </summary>
    public const string InstallFolderVariable = "InstallFolder";

    [ObservableProperty]
    private PageViewModelBase currentPage;

    [ObservableProperty]
    private InstallationState state;

    [ObservableProperty]
    private string installFolder;

    [ObservableProperty]
    private bool licenseAccepted;

    /// <summary>
    /// Set only by EvaluateInstallScenario; the attributes refresh every welcome text and
    /// CanProceed that derives from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WelcomeHeading))]
    [NotifyPropertyChangedFor(nameof(WelcomeBody))]
    [NotifyPropertyChangedFor(nameof(PrimaryActionLabel))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private bool isUpgrade;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WelcomeHeading))]
    [NotifyPropertyChangedFor(nameof(WelcomeBody))]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    private bool isDowngrade;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WelcomeBody))]
    private string previousVersion;

    /// <summary>
    /// Drives the progress, success and failure texts, so it is assigned in BeginPlan before the
    /// progress page is shown.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProgressHeading))]
    [NotifyPropertyChangedFor(nameof(SuccessHeading))]
    [NotifyPropertyChangedFor(nameof(SuccessBodySuffix))]
    [NotifyPropertyChangedFor(nameof(FailureHeading))]
    [NotifyPropertyChangedFor(nameof(CanLaunchAfterFinish))]
    private InstallMode plannedAction;

    /// <summary>
    /// Non-empty only after a failed folder validation; ApplyInstallFolder clears it on success.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasInstallFolderError))]
    private string installFolderError;

    /// <summary>
    /// Set when the folder came from the registry of an earlier install; it makes
    /// ApplyInstallFolder validate and write the folder even when folder change is disabled or a
    /// non-interactive run has a command-line folder.
    /// </summary>
    private bool _installFolderFromPreviousInstall;

    public bool HasInstallFolderError => !string.IsNullOrEmpty(InstallFolderError);

    /// <summary>
    /// Stays 0 unless Cancel, a failed detect, plan or folder check, or ApplyCompleted assigns it.
    /// </summary>
    public int ExitCode { get; private set; }

    [ObservableProperty]
    private bool launchAfterFinish = true;

    public WelcomePageViewModel WelcomeVm { get; }
    public LicensePageViewModel LicenseVm { get; }
    public OptionsPageViewModel OptionsVm { get; }
    public ProgressPageViewModel ProgressVm { get; }
    public SuccessPageViewModel SuccessVm { get; }
    public FailurePageViewModel FailureVm { get; }
    public ModifyPageViewModel ModifyVm { get; }

    public MainViewModel(
        PridefenBootstrapperApplication ba,
        IEngine engine,
        IBootstrapperCommand command,
        BundleConfiguration config,
        EngineEvents events)
    {
        _ba = ba;
        _engine = engine;
        _command = command;
        Config = config;
        Events = events;
        // MapAction turns the Burn launch action into this UI's InstallMode; upgrades are not a
        // separate mode and are tracked only through IsUpgrade.
        Mode = PackagePlanner.MapAction(command.Action);
        PlannedAction = Mode;
        // The folder is resolved before the page view models are created, so they see the initial
        // value.
        InstallFolder = InitialInstallFolder(engine, config);

        WelcomeVm = new WelcomePageViewModel(this);
        LicenseVm = new LicensePageViewModel(this);
        OptionsVm = new OptionsPageViewModel(this);
        ProgressVm = new ProgressPageViewModel(this);
        SuccessVm = new SuccessPageViewModel(this);
        FailureVm = new FailurePageViewModel(this);
        ModifyVm = new ModifyPageViewModel(this);

        // Handlers are attached in the constructor so that they are in place before Detect is
        // called. The log path is also read here.
        WireEngineEvents();

        CurrentPage = WelcomeVm;
    }

    public string Title => $"{Config.ProductDisplayName} {Config.ProductVersion}";

    /// <summary>
    /// Modify, Repair and Uninstall launches open on the modify page after detection, not on the
    /// welcome page.
    /// </summary>
    public bool IsModifyMode => Mode is InstallMode.Modify or InstallMode.Repair or InstallMode.Uninstall;

    /// <summary>
    /// None, Passive and Embedded display modes are treated as runs without user input: planning
    /// starts right after detection, and the UI shuts down after apply or failure.
    /// </summary>
    private bool IsNonInteractive =>
        _command.Display is Display.None or Display.Passive or Display.Embedded;

    private bool IsEmbedded => _command.Display == WixToolset.BootstrapperApplicationApi.Display.Embedded;

    /// <summary>
    /// Precedence: a non-blank engine InstallFolder value, formatted; otherwise the configured
    /// default, formatted. If formatting the default throws, the raw default is returned.
    /// </summary>
    private static string InitialInstallFolder(IEngine engine, BundleConfiguration config)
    {
        try
        {
            // Any engine exception here is swallowed, so the lookup falls through to the
            // configured default.
            if (engine.ContainsVariable(InstallFolderVariable))
            {
                var fromHost = engine.GetVariableString(InstallFolderVariable);
                if (!string.IsNullOrWhiteSpace(fromHost))
                    return engine.FormatString(fromHost);
            }
        }
        catch
        {
            // ignoruj
        }

        var defaultFolder = config.DefaultInstallFolder;
        // A blank default is returned unformatted, so the result can be empty or null.
        if (string.IsNullOrWhiteSpace(defaultFolder))
            return defaultFolder;

        try
        {
            return engine.FormatString(defaultFolder);
        }
        catch
        {
            return defaultFolder;
        }
    }

    /// <summary>
    /// A downgrade blocks the primary action, because the welcome text then asks the user to
    /// uninstall first.
    /// </summary>
    public bool CanProceed => !IsDowngrade;

    public string PrimaryActionLabel => IsUpgrade ? "Aktualizuj" : "Instaluj";

    public string WelcomeHeading => IsUpgrade ? "Aktualizacja produktu" : IsDowngrade ? "Nie można zainstalować" : "Witaj!";

    public string WelcomeBody =>
        IsUpgrade
            ? $"Wykryto zainstalowaną wersję {PreviousVersion}. Kreator zaktualizuje {Config.ProductDisplayName} do wersji {Config.ProductVersion}. Twoje dane i ustawienia zostaną zachowane."
            : IsDowngrade
                ? $"Zainstalowana jest nowsza wersja ({PreviousVersion}). Instalacja wersji {Config.ProductVersion} nie jest możliwa - najpierw odinstaluj obecną wersję."
                : $"Ten kreator pomoże Ci zainstalować {Config.ProductDisplayName} w wersji {Config.ProductVersion}.";

    /// <summary>
    /// Uninstall and Repair take precedence over the upgrade flag. For example, PlannedAction
    /// Install with IsUpgrade true gives the update text, while PlannedAction Repair gives the
    /// repair text whatever IsUpgrade holds.
    /// </summary>
    public string ProgressHeading => PlannedAction == InstallMode.Uninstall
        ? "Odinstalowywanie w toku…"
        : PlannedAction == InstallMode.Repair
            ? "Naprawa w toku…"
            : IsUpgrade
                ? "Aktualizacja w toku…"
                : "Instalacja w toku…";

    public string SuccessHeading => PlannedAction == InstallMode.Uninstall
        ? "Deinstalacja zakończona"
        : PlannedAction == InstallMode.Repair
            ? "Naprawa zakończona"
            : IsUpgrade
                ? "Aktualizacja zakończona"
                : "Instalacja zakończona";

    public string SuccessBodySuffix => PlannedAction == InstallMode.Uninstall
        ? " został odinstalowany."
        : PlannedAction == InstallMode.Repair
            ? " został naprawiony."
            : IsUpgrade
                ? $" został zaktualizowany do wersji {Config.ProductVersion}."
                : " został zainstalowany pomyślnie.";

    public string FailureHeading => PlannedAction == InstallMode.Uninstall
        ? "Deinstalacja nie powiodła się"
        : PlannedAction == InstallMode.Repair
            ? "Naprawa nie powiodła się"
            : IsUpgrade
                ? "Aktualizacja nie powiodła się"
                : "Instalacja nie powiodła się";

    /// <summary>Przycisk "uruchom po zakończeniu": tylko przy instalacji/aktualizacji i gdy skonfigurowano polecenie uruchomienia produktu. Naprawa/odinstalowanie świadomie go pomijają.</summary>
    public bool CanLaunchAfterFinish =>
        PlannedAction == InstallMode.Install && !string.IsNullOrEmpty(Config.LaunchAfterInstallCommand);


    /// <summary>
    /// Only starts detection; the result arrives asynchronously through the DetectCompleted
    /// handler.
    /// </summary>
    [RelayCommand]
    public void Detect()
    {
        State = InstallationState.Detecting;
        _engine.Detect();
    }

    public void AutoRun()
    {
    }

    [RelayCommand]
    public void GoToLicense()
    {
        CurrentPage = LicenseVm;
    }

    [RelayCommand]
    public void GoToOptions()
    {
        // When neither feature selection nor folder change is allowed, the options page is skipped
        // and installation starts at once.
        if (Config.AllowFeatureSelection || Config.AllowFolderChange)
        {
            CurrentPage = OptionsVm;
        }
        else
        {
            Install();
        }
    }

    [RelayCommand]
    public void GoToWelcome()
    {
        CurrentPage = WelcomeVm;
    }

    [RelayCommand]
    public void GoToModify()
    {
        CurrentPage = ModifyVm;
    }

    /// <summary>
    /// Install, Repair and Uninstall all go through BeginPlan, which maps the action and only
    /// checks the folder for installs.
    /// </summary>
    [RelayCommand]
    public void Install() => BeginPlan(LaunchAction.Install);

    [RelayCommand]
    public void Repair() => BeginPlan(LaunchAction.Repair);

    [RelayCommand]
    public void Uninstall() => BeginPlan(LaunchAction.Uninstall);

    [RelayCommand]
    public void Cancel()
    {
        ExitCode = unchecked((int)0x800704C7); // ERROR_CANCELLED
        // ExitCode is set before shutdown because RequestShutdown copies it to the bootstrapper
        // application.
        State = InstallationState.Cancelled;
        RequestShutdown();
    }

    [RelayCommand]
    public void Finish()
    {
        // The launch attempt runs before shutdown; it does nothing unless every condition in
        // TryLaunchAfterInstall holds.
        TryLaunchAfterInstall();
        RequestShutdown();
    }

    private void RequestShutdown()
    {
        // The exit code must be handed over before ShutdownUi so that the bundle reports it.
        _ba.ExitCode = ExitCode;
        _ba.ShutdownUi();
    }

    /// <summary>
    /// Launches the configured application after a successful install.
    /// Only meaningful for new installs and upgrades (not repair or uninstall).
    /// </summary>
    private void TryLaunchAfterInstall()
    {
        // All five guards must pass: the checkbox is on, a command is configured, apply succeeded,
        // the action was Install, and the display is not embedded.
        if (!LaunchAfterFinish)
            return;
        if (string.IsNullOrWhiteSpace(Config.LaunchAfterInstallCommand))
            return;
        if (State != InstallationState.Applied)
            return;
        if (PlannedAction != InstallMode.Install)
            return;
        if (IsEmbedded)
            return;

        try
        {
            var resolved = ResolveLaunchTarget();
            if (string.IsNullOrWhiteSpace(resolved))
                return;

            // When the resolved command cannot be split into an executable and arguments, it is
            // logged and skipped rather than started.
            if (!LaunchCommandLine.TrySplitLaunchCommand(resolved, out var exePath, out var arguments))
            {
                TryLog($"[Pridefen BA] Pomijam uruchomienie po instalacji: „{resolved}\" nie jest bezwzględną ścieżką do istniejącego pliku.");
                return;
            }

            // Shell execute is used, and the working directory is set to the executable's own
            // folder when one can be taken from the path.
            var startInfo = new ProcessStartInfo(exePath)
            {
                UseShellExecute = true,
                Arguments = arguments
            };

            var workingDirectory = Path.GetDirectoryName(exePath);
            if (!string.IsNullOrEmpty(workingDirectory))
                startInfo.WorkingDirectory = workingDirectory;

            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            TryLog("Launch after install failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Logging is best effort; an engine exception here is swallowed so that it cannot break the
    /// caller's flow.
    /// </summary>
    private void TryLog(string message)
    {
        try
        {
            _engine.Log(LogLevel.Standard, message);
        }
        catch
        {
            // ignoruj
        }
    }

    /// <summary>
    /// Odczytuje folder poprzedniej instalacji z rejestru HKLM (widok 64- i 32-bitowy).
    /// </summary>
    private string ReadPreviousInstallFolder()
    {
        // Falls back to the product display name when no registry key is configured. For example,
        // with key name X the path is Software\Pridefen\X\Install.
        var key = string.IsNullOrWhiteSpace(Config.InstallRegistryKey) ? Config.ProductDisplayName : Config.InstallRegistryKey;
        var subKey = @"Software\Pridefen\" + key + @"\Install";

        // The 64-bit view is tried first. The first view with a valid InstallPath wins, and an
        // exception in one view just moves on to the next.
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            try
            {
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var install = hklm.OpenSubKey(subKey);
                var path = install?.GetValue("InstallPath") as string;
                // Validation runs on the whitespace-trimmed value with its trailing backslashes
                // removed; the returned value has only its trailing backslashes removed.
                if (!string.IsNullOrWhiteSpace(path) && IsValidInstallFolder(path.Trim().TrimEnd('\\')))
                    return path.TrimEnd('\\');
            }
            catch
            {
                // sprobuj drugi widok rejestru
            }
        }

        // Null means neither registry view yielded a usable folder.
        return null;
    }

    /// <summary>Sprawdza wybrany folder instalacji i przekazuje go do zmiennej Burna.</summary>
    private bool ApplyInstallFolder()
    {
        // With folder change disabled and no registry-provided folder, the engine variable is left
        // as it is and planning continues.
        if (!Config.AllowFolderChange && !_installFolderFromPreviousInstall)
            return true;

        // A non-interactive run that got the folder from the command line keeps that value without
        // validation.
        if (IsNonInteractive && !_installFolderFromPreviousInstall && HasCommandLineInstallFolder())
            return true;

        var folder = (InstallFolder ?? string.Empty).Trim();

        // Rozwin zmienne Burna w sciezce
        try
        {
            // Burn variable references in the typed path are expanded; if formatting fails, the
            // text is validated as typed.
            folder = _engine.FormatString(folder);
        }
        catch
        {
            // zostaw folder bez zmian
        }

        // For example, "C:\Apps\Prod\" becomes "C:\Apps\Prod" before validation and before it is
        // stored.
        folder = folder.Trim().TrimEnd('\\');

        if (!IsValidInstallFolder(folder))
        {
            InstallFolderError = @"Podaj pełną ścieżkę folderu, np. C:\Program Files\Pridefen\Produkt.";
            return false;
        }

        InstallFolderError = null;
        // Writing back the normalized path makes the UI show exactly what the engine will receive.
        InstallFolder = folder;
        _engine.SetVariableString(InstallFolderVariable, folder, false);

        TryLog("[Pridefen BA] Folder instalacji: " + folder);
        return true;
    }

    /// <summary>
    /// Pelna sciezka z litera dysku, bez niedozwolonych znakow.
    /// </summary>
    private static bool IsValidInstallFolder(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder))
            return false;

        try
        {
            if (folder.Length < 3 || folder[1] != ':' || folder[2] != '\\')
                return false;
            if (folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            if (folder.IndexOfAny(new[] { '*', '?', '"', '<', '>', '|' }) >= 0)
                return false;
            // The search starts at index 2, so only the drive colon at index 1 is allowed.
            if (folder.IndexOf(':', 2) >= 0)
                return false;

            // GetFullPath rejects other malformed paths by throwing, which the catch turns into
            // false.
            var full = Path.GetFullPath(folder);
            return full.Length > 0;
        }
        catch
        {
            return false;
        }
    }

    private void BeginPlan(LaunchAction action)
    {
        // The mapping is done first so that headings and the package verb reflect the action even
        // if folder validation stops the plan.
        PlannedAction = PackagePlanner.MapAction(action);

        if (PlannedAction == InstallMode.Install && !ApplyInstallFolder())
        {
            // Without a user to correct the folder, the run fails with an invalid-parameter exit
            // code and shuts down. An interactive run returns to the options page, which shows
            // InstallFolderError.
            if (IsNonInteractive)
            {
                State = InstallationState.Failed;
                ExitCode = unchecked((int)0x80070057); // ERROR_INVALID_PARAMETER
                FailureVm.SetError(ExitCode, "Nieprawidłowy folder instalacji: " + InstallFolder);
                CurrentPage = FailureVm;
                RequestShutdown();
            }
            else
            {
                CurrentPage = OptionsVm;
            }

            return;
        }

        State = InstallationState.Planning;
        CurrentPage = ProgressVm;

        // The outcome arrives in the PlanCompleted handler, which goes on to Apply.
        _engine.Plan(action, _command.Scope);
    }

    private void WireEngineEvents()
    {
        // This can fire once per related bundle, so the highest parseable version is kept. For
        // example, "1.2.0" then "1.10.0" keeps 1.10.0, because Version compares numerically. A
        // parseable version also replaces an earlier unparseable one.
        _ba.RelatedBundleDetected += (_, e) => _ba.OnUi(() =>
        {
            Events.RelatedBundleDetected = true;
            // Zachowaj najwyzsza wykryta wersje
            if (Version.TryParse((e.Version ?? string.Empty).Trim(), out var detected)
                && (!Version.TryParse((Events.DetectedRelatedBundleVersion ?? string.Empty).Trim(), out var known)
                    || detected > known))
            {
                Events.DetectedRelatedBundleVersion = e.Version;
            }
            // Wersja nieparsowalna: uzyj jej tylko, gdy nic jeszcze nie wykryto
            if (string.IsNullOrWhiteSpace(Events.DetectedRelatedBundleVersion))
            {
                Events.DetectedRelatedBundleVersion = e.Version;
            }
        });

        _ba.DetectCompleted += (_, e) => _ba.OnUi(() =>
        {
            // A negative status is a failure HRESULT; the failure page is shown, and only
            // non-interactive runs shut down right away.
            if (e.Status < 0)
            {
                State = InstallationState.DetectFailed;
                ExitCode = e.Status;
                FailureVm.SetError(e.Status, "Detect failed");
                CurrentPage = FailureVm;
                if (IsNonInteractive) RequestShutdown();
                return;
            }

            State = InstallationState.Ready;
            // This must run after all related-bundle events and before planning, so the upgrade
            // flags and any registry folder are in place for BeginPlan.
            EvaluateInstallScenario();

            if (IsNonInteractive)
            {
                // A non-interactive run plans the command-line action directly, without showing
                // the wizard pages.
                BeginPlan(_command.Action);
                return;
            }

            // An interactive Install launch stays on the welcome page shown since construction.
            if (IsModifyMode)
            {
                CurrentPage = ModifyVm;
            }
        });

        _ba.PlanCompleted += (_, e) => _ba.OnUi(() =>
        {
            if (e.Status < 0)
            {
                State = InstallationState.Failed;
                ExitCode = e.Status;
                FailureVm.SetError(e.Status, "Plan failed");
                CurrentPage = FailureVm;
                if (IsNonInteractive) RequestShutdown();
                return;
            }

            State = InstallationState.Applying;
            // A successful plan goes straight to Apply, using the UI window as the parent for
            // engine dialogs.
            _engine.Apply(_ba.WindowHandle);
        });

        _ba.ApplyStarted += (_, _) => _ba.OnUi(() => CurrentPage = ProgressVm);

        _ba.ExecutePackageStarted += (_, e) => _ba.OnUi(() =>
        {
            Events.CurrentPackageId = e.PackageId;
            // The verb comes from PlannedAction, for example "Usuwanie" followed by the package id
            // during an uninstall.
            Events.CurrentActionDescription = $"{PackageActionVerb} {e.PackageId}";
        });

        _ba.ExecuteProgressed += (_, e) => _ba.OnUi(() =>
        {
            Events.CurrentPackageProgressPercent = e.ProgressPercentage;
            Events.OverallProgressPercent = e.OverallPercentage;
        });

        _ba.ErrorRaised += (_, e) => _ba.OnUi(() =>
        {
            // Only the most recent error is kept; ApplyCompleted uses its message as the failure
            // text.
            Events.LastErrorCode = e.ErrorCode;
            Events.LastErrorMessage = e.ErrorMessage;
        });

        _ba.ApplyCompleted += (_, e) => _ba.OnUi(() =>
        {
            // The apply status becomes the exit code even on success, so a non-negative status
            // such as 0 is reported unchanged.
            ExitCode = e.Status;

            if (e.Status >= 0)
            {
                State = InstallationState.Applied;
                CurrentPage = SuccessVm;
            }
            else
            {
                State = InstallationState.Failed;
                // Without a recorded engine error, the message falls back to the failure heading
                // followed by a period.
                FailureVm.SetError(e.Status, Events.LastErrorMessage ?? $"{FailureHeading}.");
                CurrentPage = FailureVm;
            }

            // Non-interactive runs try the launch and shut down at once; interactive runs wait for
            // the Finish command.
            if (IsNonInteractive)
            {
                TryLaunchAfterInstall();
                RequestShutdown();
            }
        });

        try
        {
            // The log path is read only once, here; OpenLog does nothing while it is empty.
            if (_engine.ContainsVariable("WixBundleLog"))
            {
                Events.LogFilePath = _engine.GetVariableString("WixBundleLog");
            }
        }
        catch
        {
            // ignoruj
        }
    }

    [RelayCommand]
    public void OpenLog()
    {
        var path = Events.LogFilePath;
        if (string.IsNullOrEmpty(path))
            return;
        try
        {
            // Shell execute opens the log with its associated program; failures are ignored.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch
        {
            // ignoruj
        }
    }

    [RelayCommand]
    public void OpenSupportPage()
    {
        try
        {
            // The support URL is opened through the shell; any failure, including a missing URL,
            // is ignored.
            Process.Start(new ProcessStartInfo(Config.ProductSupportUrl) { UseShellExecute = true });
        }
        catch
        {
            // ignoruj
        }
    }

    /// <summary>
    /// Detects whether the package is being installed as an Upgrade, Downgrade or Reinstall (same version).
    /// </summary>
    private void EvaluateInstallScenario()
    {
        var previousVersion = Events.DetectedRelatedBundleVersion;

        // Without a detected related bundle, both flags stay false and the folder is not taken
        // from the registry.
        if (string.IsNullOrWhiteSpace(previousVersion))
            return;

        PreviousVersion = previousVersion;

        if (Version.TryParse(previousVersion.Trim(), out var prev) &&
            Version.TryParse((Config.ProductVersion ?? string.Empty).Trim(), out var target))
        {
            if (prev < target)
                IsUpgrade = true;
            else if (prev > target)
                IsDowngrade = true;
        }
        else
        {
            IsUpgrade = true;
        }

        var scenario = IsUpgrade ? "Upgrade" : IsDowngrade ? "Downgrade" : "Reinstall/Same";
        try
        {
            _engine.Log(LogLevel.Standard, $"[Pridefen BA] Scenariusz instalacji: {scenario}; wykryta wersja={previousVersion}; docelowa={Config.ProductVersion}");
        }
        catch
        {
        }

        // Podpowiedz folder poprzedniej instalacji, o ile nie podano go w wierszu polecen.
        if (!IsDowngrade && !HasCommandLineInstallFolder())
        {
            var previousFolder = ReadPreviousInstallFolder();
            if (!string.IsNullOrWhiteSpace(previousFolder))
            {
                InstallFolder = previousFolder;
                _installFolderFromPreviousInstall = true;
                TryLog($"[Pridefen BA] Folder poprzedniej instalacji: {previousFolder}");
            }
        }
    }

    /// <summary>
    /// True only when the InstallFolder engine variable exists and is non-blank; any engine
    /// exception counts as false.
    /// </summary>
    private bool HasCommandLineInstallFolder()
    {
        try
        {
            return _engine.ContainsVariable(InstallFolderVariable)
                && !string.IsNullOrWhiteSpace(_engine.GetVariableString(InstallFolderVariable));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Rozwija polecenie uruchomienia po instalacji: podstawia folder instalacji i zmienne Burna.</summary>
    private string ResolveLaunchTarget()
    {
        var command = Config.LaunchAfterInstallCommand ?? "";
        if (command.Length == 0)
            return "";

        // Podstaw folder instalacji za token, np. "[INSTALLFOLDER]app.exe"
        const string token = "[INSTALLFOLDER]";
        var tokenIndex = command.IndexOf(token, StringComparison.OrdinalIgnoreCase);
        if (tokenIndex >= 0)
        {
            var folder = InstallFolder ?? "";
            try
            {
                folder = _engine.FormatString(folder);
            }
            catch
            {
            }
            // An empty folder just removes the token; otherwise exactly one backslash separates
            // the folder from the rest.
            if (!string.IsNullOrEmpty(folder))
                folder = folder.TrimEnd('\\') + "\\";
            command = command.Substring(0, tokenIndex) + folder + command.Substring(tokenIndex + token.Length);
        }

        // Pozostale zmienne rozwija Burn.
        try
        {
            // The whole command is then passed through Burn formatting; if that throws, the partly
            // substituted command is returned.
            command = _engine.FormatString(command);
        }
        catch
        {
        }

        return command;
    }

    /// <summary>
    /// Install and any other mode fall to the default verb.
    /// </summary>
    private string PackageActionVerb => PlannedAction switch
    {
        InstallMode.Repair => "Naprawianie",
        InstallMode.Uninstall => "Usuwanie",
        _ => "Instalowanie"
    };

}
