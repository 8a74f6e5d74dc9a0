/*
 * Runs a modal login dialog on top of LogowanieViewModel. Pokaz builds the model and window, shows
 * the dialog, and only on confirmation copies the connection into the settings and remembers the
 * choice. On load the window starts the model's detection, and each PodmiotWskazany event starts
 * an operator refresh that replaces the tracked task. Closing cancels the one shared token source
 * and awaits whichever task is current before disposing it. After each detection, focus moves to
 * the first field that still needs input.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Priretia.MigrationAssistant.App.Bootstrap;
using Priretia.MigrationAssistant.App.ViewModels;

namespace Priretia.MigrationAssistant.App.Views;

/// <summary>Okno logowania — serwer, uwierzytelnianie SQL, baza i operator.</summary>
public partial class LogowanieWindow : Window
{
    private readonly LogowanieViewModel _model;
    /// <summary>
    /// One token source serves every async call started here; it is cancelled on close or Anuluj
    /// and disposed only after the tracked task ends.
    /// </summary>
    private readonly CancellationTokenSource _zrodloAnulowania = new();

    /// <summary>Bieżące wykrywanie; zamknięcie okna czeka na jego zakończenie.</summary>
    private Task _wykrywanie = Task.CompletedTask;

    private LogowanieWindow(LogowanieViewModel model)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        InitializeComponent();
        DataContext = _model;
        // PasswordBox.Password cannot be data-bound, so a stored password is copied in by hand;
        // the two change handlers below copy edits back into the model.
        if (!string.IsNullOrEmpty(_model.Haslo))
        {
            HasloSqlBox.Password = _model.Haslo;
        }

        _model.PodmiotWskazany += NaWskazaniuPodmiotu;
        Loaded += NaZaladowaniu;
        Closed += NaZamknieciu;
    }

    private async void NaZamknieciu(object? nadawca, EventArgs e)
    {
        // Unsubscribe first so a late event from the model cannot start a new refresh on a window
        // that is already closed.
        _model.PodmiotWskazany -= NaWskazaniuPodmiotu;
        _zrodloAnulowania.Cancel();
        try
        {
            // Only the task held in _wykrywanie is awaited, so the token is not disposed while
            // that task still observes it.
            await _wykrywanie.ConfigureAwait(true);
        }
        catch (Exception)
        {
            // Okno jest już zamknięte — wynik wykrywania nie ma gdzie trafić.
        }

        _zrodloAnulowania.Dispose();
    }

    /// <summary>
    /// Pokazuje okno i, po zatwierdzeniu, przenosi wybrane połączenie do
    /// <see cref="AppSettings"/> oraz zapamiętuje wybór. Zwraca <see langword="false"/>,
    /// gdy operator zamknął okno bez logowania — wtedy ustawienia zostają bez zmian.
    /// </summary>
    public static bool Pokaz(AppSettings ustawienia, LogowanieStore sklep)
    {
        if (ustawienia == null) throw new ArgumentNullException(nameof(ustawienia));
        if (sklep == null) throw new ArgumentNullException(nameof(sklep));

        var model = new LogowanieViewModel(sklep, ustawienia);
        var okno = new LogowanieWindow(model);
        // ShowDialog returns bool?; both null and false count as closing without login, and the
        // settings stay untouched.
        if (!okno.ShowDialog().GetValueOrDefault())
        {
            return false;
        }

        // The settings are updated before the choice is persisted.
        model.PrzeniesDo(ustawienia);
        model.ZapamietajWybor();
        return true;
    }

    private async void NaZaladowaniu(object? nadawca, RoutedEventArgs e)
    {
        // WPF can raise Loaded more than once, so detaching makes detection start only once.
        Loaded -= NaZaladowaniu;
        try
        {
            // The task is stored before awaiting so that NaZamknieciu can wait for this run.
            _wykrywanie = _model.StartAsync(_zrodloAnulowania.Token);
            await _wykrywanie.ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            return; // Okno zamknięte w trakcie wykrywania.
        }

        // The window may have closed after detection finished without being cancelled, in which
        // case focus is skipped.
        if (IsLoaded)
        {
            UstawFokus();
        }
    }

    private void UstawFokus()
    {
        System.Windows.Controls.Control? cel;
        // Example: connected with an operator already chosen gives the operator password box;
        // connected without one gives the operator list; not connected with a blank server gives
        // the server list; otherwise the database list.
        if (_model.PolaczonoZPodmiotem && !string.IsNullOrWhiteSpace(_model.Operator))
        {
            // Operator już wybrany: zostało hasło.
            cel = HasloOperatoraBox;
        }
        else if (_model.PolaczonoZPodmiotem)
        {
            // Połączono: trzeba wybrać operatora.
            cel = OperatorCombo;
        }
        else if (string.IsNullOrWhiteSpace(_model.Serwer))
        {
            cel = SerwerCombo;
        }
        else
        {
            cel = BazaCombo;
        }
        cel?.Focus();
    }

    private void PolaczenieToggle_Click(object? nadawca, RoutedEventArgs e)
    {
        _model.PolaczenieRozwiniete = !_model.PolaczenieRozwiniete;
        // Collapsing needs no focus change; on expanding, focus goes to the SQL login box or the
        // Windows authentication checkbox.
        if (!_model.PolaczenieRozwiniete)
        {
            return;
        }

        if (_model.AutentykacjaSql)
        {
            LoginSqlBox.Focus();
        }
        else
        {
            AutentykacjaWindowsCheck.Focus();
        }
    }

    private async void Polacz_Click(object? nadawca, RoutedEventArgs e)
    {
        try
        {
            // When enumerating subjects can be skipped, only the operators are refreshed; both
            // calls run quietly.
            if (_model.MoznaPominacEnumeracje)
            {
                await _model.OdswiezOperatorowAsync(cicho: true, _zrodloAnulowania.Token).ConfigureAwait(true);
            }
            else
            {
                await _model.OdswiezPodmiotyAsync(cicho: true, _zrodloAnulowania.Token).ConfigureAwait(true);
            }
        }
        catch (OperationCanceledException)
        {
            // zamknięto okno
        }
    }

    private async void NaWskazaniuPodmiotu(object? nadawca, EventArgs e)
    {
        // A refresh already in progress is left alone, so no second run starts and replaces the
        // tracked task.
        if (_model.Zajety)
        {
            return;
        }

        try
        {
            _wykrywanie = _model.OdswiezOperatorowAsync(cicho: true, _zrodloAnulowania.Token);
            await _wykrywanie.ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Okno zamknięte w trakcie pobierania operatorów.
        }

        if (IsLoaded)
        {
            UstawFokus();
        }
    }

    private async void Szukaj_Click(object? nadawca, RoutedEventArgs e)
    {
        try
        {
            await _model.SkanujSiecAsync(_zrodloAnulowania.Token, false).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // zamknięto okno
        }
    }

    private void HasloSql_Zmiana(object? nadawca, RoutedEventArgs e)
    {
        // Setting HasloSqlBox.Password in the constructor raises this handler, which only writes
        // the same value back.
        if (_model != null)
        {
            _model.Haslo = HasloSqlBox.Password;
        }
    }

    private void HasloOperatora_Zmiana(object? nadawca, RoutedEventArgs e)
    {
        if (_model != null)
        {
            _model.OperatorHaslo = HasloOperatoraBox.Password;
        }
    }

    private void Zaloguj_Click(object? nadawca, RoutedEventArgs e)
    {
        // Until the model allows login, the click does nothing and DialogResult stays unset.
        if (!_model.MoznaZalogowac)
        {
            return;
        }

        DialogResult = true;
        Close();
    }

    private void Anuluj_Click(object? nadawca, RoutedEventArgs e)
    {
        // Running calls are stopped before closing; NaZamknieciu cancels again, and a repeated
        // Cancel has no further effect.
        _zrodloAnulowania.Cancel();
        DialogResult = false;
        Close();
    }
}
