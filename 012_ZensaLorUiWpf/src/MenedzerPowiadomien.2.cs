using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Pokazuje banery — jeden naraz, reszta czeka w kolejce. Niczego nie odświeża
/// samo: host podpina je pod <c>LicencjonowaniePridefen.Powiadomienie</c>.
///
/// Powiadomienie zamienia na <c>StanPowiadomienia</c> i pokazuje baner na wątku
/// dyspozytora przez <c>BeginInvoke</c>, więc <see cref="Pokaz"/> można wołać z
/// dowolnego wątku.
/// </summary>
/// <example>
/// <code language="csharp">
/// using var menedzer = new MenedzerPowiadomien();
/// menedzer.PoproszonoOPanel += (_, _) =&gt; panel.PokazObok(glowneOkno);
///
/// void Rozlicz(object nadawca, PowiadomienieLicencji stan) =&gt; menedzer.Pokaz(stan);
/// fasada.Powiadomienie += Rozlicz;
///
/// glowneOkno.Closed += (_, _) =&gt;
/// {
///     fasada.Powiadomienie -= Rozlicz;
/// };
/// </code>
/// </example>
public sealed class MenedzerPowiadomien : System.IDisposable
{
    // Najwyżej tyle banerów czeka w kolejce; kolejne są odrzucane.
    private const int NajwiecejWKolejce = 3;

    private readonly Dispatcher _dyspozytor;
    private readonly Func<WariantMotywu?> _wariant;
    private readonly Queue<StanPowiadomienia> _kolejka = new();
    private readonly object _zamek = new();

    private OknoPowiadomienia _biezace;
    private bool _zwolniony;

    /// <param name="dyspozytor">Główny wątek UI — domyślnie dyspozytor aplikacji WPF albo bieżący.</param>
    /// <param name="wariant">Wariant motywu dla każdego nowego banera — domyślnie brak.</param>
    public MenedzerPowiadomien(Dispatcher dyspozytor = null, Func<WariantMotywu?> wariant = null)
    {
        // Order of choice: the dispatcher passed in, then the WPF application's dispatcher, then
        // the dispatcher of the calling thread.
        _dyspozytor = dyspozytor ?? System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        _wariant = wariant ?? (() => null);
    }

    /// <summary>
    /// Użytkownik poprosił w banerze o otwarcie panelu licencji.
    /// </summary>
    public event EventHandler PoproszonoOPanel;

    /// <summary>
    /// Wyświetla banner wynikający z przekazanego powiadomienia licencyjnego.
    /// </summary>
    /// <param name="powiadomienie">Rozliczenie funkcji przekazane przez SDK klienta.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="powiadomienie"/> ma wartość <see langword="null"/>.</exception>
    public void Pokaz(PowiadomienieLicencji powiadomienie)
    {
        if (powiadomienie is null)
        {
            throw new System.ArgumentNullException(nameof(powiadomienie));
        }

        // After Dispose, notifications are ignored silently instead of throwing.
        if (_zwolniony)
        {
            return;
        }

        // The state is built on the calling thread, before the hop to the UI thread.
        var stan = new StanPowiadomienia(powiadomienie);

        _dyspozytor.BeginInvoke(new Action(() => PokazNaWatkuUi(stan)));
    }

    private void PokazNaWatkuUi(StanPowiadomienia stan)
    {
        // Checked again on the UI thread, because Dispose may have run after the BeginInvoke was
        // queued.
        if (_zwolniony)
        {
            return;
        }

        lock (_zamek)
        {
            if (_biezace is not null)
            {
                // With one banner showing and three waiting, a fourth waiting notification is
                // dropped and never shown.
                if (_kolejka.Count >= NajwiecejWKolejce)
                {
                    return;
                }

                _kolejka.Enqueue(stan);
                return;
            }
        }

        // Called outside the lock because it builds and shows a window.
        Otworz(stan);
    }

    private void Otworz(StanPowiadomienia stan)
    {
        OknoPowiadomienia okno;
        try
        {
            // The theme delegate is asked again for each banner, so the current Motyw is used.
            okno = new OknoPowiadomienia(stan, _wariant());
        }
        catch (System.Exception)
        {
            // Banera nie udało się zbudować — to powiadomienie przepada.
            return;
        }

        lock (_zamek)
        {
            _biezace = okno;
        }

        okno.PoproszonoOPanel += (_, _) => PoproszonoOPanel?.Invoke(this, System.EventArgs.Empty);
        // Closing a banner opens the next waiting one, so banners appear strictly one after
        // another.
        okno.Closed += (_, _) => PoBiezacym();

        try
        {
            okno.Show();
        }
        catch (System.Exception)
        {
            // Banera nie udało się pokazać — następne powiadomienie otworzy się od razu.
            lock (_zamek)
            {
                // A failed Show leaves the queue as it is; the next incoming notification is shown
                // directly.
                _biezace = null;
            }
        }
    }

    private void PoBiezacym()
    {
        StanPowiadomienia nastepny = null;

        lock (_zamek)
        {
            _biezace = null;
            // After Dispose, closing the last banner does not pull from the queue.
            if (!_zwolniony && _kolejka.Count > 0)
            {
                nastepny = _kolejka.Dequeue();
            }
        }

        if (nastepny is not null)
        {
            Otworz(nastepny);
        }
    }

    /// <summary>Zamyka widoczny baner i odrzuca oczekujące powiadomienia. Nie odłącza zdarzenia — robi to właściciel.</summary>
    public void Dispose()
    {
        if (_zwolniony)
        {
            return;
        }

        // Set before closing the window, so the Closed handler does not open a queued banner.
        _zwolniony = true;

        OknoPowiadomienia doZamkniecia;
        lock (_zamek)
        {
            doZamkniecia = _biezace;
            _biezace = null;
            _kolejka.Clear();
        }

        if (doZamkniecia is null)
        {
            return;
        }

        // Zamknięcie synchronicznie, na wątku okna banera.
        try
        {
            // Invoke blocks until the banner is closed, so after Dispose returns no banner is left
            // open.
            doZamkniecia.Dispatcher.Invoke(() =>
            {
                try
                {
                    doZamkniecia.Close();
                }
                catch (InvalidOperationException)
                {
                }
            });
        }
        catch (System.Exception)
        {
            // Dyspozytor zniknął razem z procesem.
        }
    }
}
