using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Motyw;
using System.Windows;
using System.Windows.Threading;

namespace ZensaLor.Ui.Wpf;

/// <summary>
/// Pokazuje okna powiadomień licencyjnych po kolei - nie więcej niż jedno naraz.
///
/// <para>Kolejne powiadomienia trafiają do kolejki ograniczonej
/// (<see cref="NajwiecejWKolejce"/>); nadmiarowe przepadają.</para>
///
/// <para>Okna pokazuje wątek dyspozytora: przekazanego przez hosta, a bez niego -
/// dyspozytora aplikacji albo bieżącego.</para>
/// </summary>
public sealed class MenedzerPowiadomien : IDisposable
{
    /// <summary>
    /// Counts only waiting items. With one window open and three queued, a fifth notification is
    /// dropped.
    /// </summary>
    private const int NajwiecejWKolejce = 3;
    private readonly Dispatcher _dyspozytor;
    private readonly Func<WariantMotywu?> _wariant;
    private readonly Queue<StanPowiadomienia> _kolejka = new();
    private readonly object _zamek = new();
    private OknoPowiadomienia? _biezace;
    private bool _zwolniony;

    public MenedzerPowiadomien(Dispatcher? dyspozytor = null, Func<WariantMotywu?>? wariant = null)
    {
        // The dispatcher is fixed at construction. Every window is shown through it, whichever
        // thread calls Pokaz.
        _dyspozytor = dyspozytor
                      ?? Application.Current?.Dispatcher
                      ?? Dispatcher.CurrentDispatcher;
        _wariant = wariant ?? (() => null);
    }

    /// <summary>
    /// Okno powiadomienia poprosiło o panel - host go otwiera. Zdarzenie podnoszone jest
    /// z wątku UI.
    /// </summary>
    public event EventHandler? PoproszonoOPanel;

    /// <summary>
    /// Wyświetla powiadomienie. Metodę wolno wywołać z dowolnego wątku - okno pokazuje
    /// się przez dyspozytor.
    /// </summary>
    public void Pokaz(PowiadomienieLicencji powiadomienie)
    {
        if (powiadomienie is null)
        {
            throw new ArgumentNullException(nameof(powiadomienie));
        }
        if (_zwolniony)
        {
            return;
        }
        var stan = new StanPowiadomienia(powiadomienie);
        // BeginInvoke does not block the caller. A notification posted before Dispose is discarded
        // by the check on the UI thread.
        _dyspozytor.BeginInvoke((Action)(() => PokazNaWatkuUi(stan)));
    }

    private void PokazNaWatkuUi(StanPowiadomienia stan)
    {
        if (_zwolniony)
        {
            return;
        }
        lock (_zamek)
        {
            // Notifications queue only while a window is open. When the queue is full, the newest
            // is dropped and older ones keep their order.
            if (_biezace is not null)
            {
                if (_kolejka.Count >= NajwiecejWKolejce)
                {
                    return;
                }
                _kolejka.Enqueue(stan);
                return;
            }
        }
        // Opened outside the lock because Show runs window code that may re-enter this manager.
        Otworz(stan);
    }

    private void Otworz(StanPowiadomienia stan)
    {
        OknoPowiadomienia okno;
        try
        {
            // If construction fails, this notification is lost. Items already queued wait until a
            // later window closes.
            okno = new OknoPowiadomienia(stan, _wariant());
        }
        catch
        {
            // Brak możliwości pokazania okna nie może zatrzymać aktualizowania stanu
            // licencji.
            return;
        }
        lock (_zamek)
        {
            // Set before Show, so notifications arriving while it opens are queued instead of
            // opening a second window.
            _biezace = okno;
        }
        okno.PoproszonoOPanel += (_, _) =>
        {
            PoproszonoOPanel?.Invoke(this, EventArgs.Empty);
        };
        // Closing the window drains the queue one item at a time.
        okno.Closed += (_, _) => PoBiezacym();
        try
        {
            okno.Show();
        }
        catch
        {
            lock (_zamek)
            {
                _biezace = null;
            }
        }
    }

    /// <summary>
    /// The next item is taken under the lock but opened outside it, following the same rule as
    /// PokazNaWatkuUi.
    /// </summary>
    private void PoBiezacym()
    {
        StanPowiadomienia? nastepny = null;
        lock (_zamek)
        {
            _biezace = null;
            // After Dispose, nothing more is opened even if the closing window raises Closed.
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

    public void Dispose()
    {
        if (_zwolniony)
        {
            return;
        }
        // Set before the lock so that Pokaz and PokazNaWatkuUi, which read it without locking,
        // stop early.
        _zwolniony = true;
        OknoPowiadomienia? doZamkniecia;
        lock (_zamek)
        {
            doZamkniecia = _biezace;
            // Cleared before closing, so the Closed handler finds an empty queue and opens
            // nothing.
            _biezace = null;
            _kolejka.Clear();
        }
        if (doZamkniecia is null)
        {
            return;
        }
        try
        {
            // Close must run on the window's own thread, and Dispose may be called from any
            // thread. InvalidOperationException from a window already closing is ignored.
            doZamkniecia.Dispatcher.Invoke(() =>
            {
                try { doZamkniecia.Close(); } catch (InvalidOperationException) { }
            });
        }
        catch
        {
        }
    }
}
