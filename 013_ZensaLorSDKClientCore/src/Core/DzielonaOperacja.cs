/*
 * Runs one shared asynchronous operation at a time, so callers that ask with the same key while it
 * runs await one result instead of starting a second run. WykonajAsync decides under the lock
 * whether to join the current run or start a new one. It counts the caller as a waiter, starts
 * UruchomAsync only for the caller that created the run, and hands every caller to CzekajAsync. A
 * different key replaces the current run, so the older run keeps going but no new callers join it.
 * When the last waiter cancels before the run completes, Odejdz marks the run abandoned and
 * cancels its token.
 */
namespace ZensaLor.SDK.Client.Core.Core;

using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// <para>
/// Jedna wykonywana naraz operacja sieciowa, którą dzielą wszyscy, którzy się o nią pytają.
/// </para>
/// </summary>
internal sealed class DzielonaOperacja<T>
{
    /// <summary>
    /// Every read and write of _trwajaca and of a run's flags and counter happens under this
    /// caller-supplied lock.
    /// </summary>
    private readonly object _zamek;
    /// <summary>
    /// Null when no run is current; a newer key overwrites it while the older run may still be
    /// executing.
    /// </summary>
    private Trwajaca? _trwajaca;

    public DzielonaOperacja(object zamek)
    {
        _zamek = zamek ?? throw new ArgumentNullException(nameof(zamek));
    }

    public bool Trwa
    {
        get { lock (_zamek) { return _trwajaca is not null; } }
    }

    public Task<T> WykonajAsync(string klucz, Func<CancellationToken, Task<T>> operacja, CancellationToken anulowanie)
    {
        if (operacja == null) throw new ArgumentNullException(nameof(operacja));

        if (anulowanie.IsCancellationRequested)
        {
            return Task.FromCanceled<T>(anulowanie);
        }

        Trwajaca wspolna;
        bool uruchom = false;

        lock (_zamek)
        {
            // A null key is stored as an empty string, and string.Equals("", null) is false, so
            // two calls with a null key never share a run.
            if (_trwajaca is not null && string.Equals(_trwajaca.Klucz, klucz, StringComparison.Ordinal))
            {
                wspolna = _trwajaca;
            }
            else
            {
                wspolna = new Trwajaca(klucz ?? string.Empty);
                _trwajaca = wspolna;
                uruchom = true;
            }

            // The waiter is counted inside the same lock that found or created the run, so Odejdz
            // cannot see a zero count between joining and counting.
            wspolna.Czekajacy++;
        }

        if (uruchom)
        {
            // The operation starts outside the lock, and the task is not awaited because
            // UruchomAsync catches the operation's exception and passes it to the shared result
            // instead.
            _ = UruchomAsync(wspolna, operacja);
        }

        return CzekajAsync(wspolna, anulowanie);
    }

    private async Task UruchomAsync(Trwajaca wspolna, Func<CancellationToken, Task<T>> operacja)
    {
        T wynik = default!;
        Exception? blad = null;
        bool porzucona;

        try
        {
            // The run gets its own token rather than any caller's, so one caller cancelling does
            // not stop the work for the others.
            wynik = await operacja(wspolna.Anulowanie.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            blad = ex;
        }

        lock (_zamek)
        {
            // The run clears the slot only if it is still current, because a call with another key
            // may already have put a newer run there.
            if (ReferenceEquals(_trwajaca, wspolna))
            {
                _trwajaca = null;
            }

            // This flag is set under the lock, so an Odejdz that comes later sees it and does not
            // cancel a run that has finished.
            wspolna.Zakonczona = true;
            porzucona = wspolna.Porzucona;
        }

        if (porzucona)
        {
            // Wszyscy czekający już odeszli z anulowaniem.
            wspolna.Wynik.TrySetCanceled();
        }
        else if (blad is not null)
        {
            wspolna.Wynik.TrySetException(blad);
        }
        else
        {
            wspolna.Wynik.TrySetResult(wynik);
        }
    }

    /// <summary>
    /// Każdy czekający może odejść przy własnym anulowaniu, nie przerywając operacji pozostałym.
    /// </summary>
    private async Task<T> CzekajAsync(Trwajaca wspolna, CancellationToken anulowanie)
    {
        // A token that can never cancel needs no registration, so the caller just awaits the
        // shared result.
        if (!anulowanie.CanBeCanceled)
        {
            return await wspolna.Wynik.Task.ConfigureAwait(false);
        }

        var anulowano = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        using (anulowanie.Register(() => anulowano.TrySetResult(true)))
        {
            Task ukonczone = await Task.WhenAny(wspolna.Wynik.Task, anulowano.Task).ConfigureAwait(false);
            // If the result task finished first, the caller takes the result; otherwise it leaves
            // as a waiter and gets the cancellation exception for its own token.
            if (!ReferenceEquals(ukonczone, wspolna.Wynik.Task))
            {
                Odejdz(wspolna);
                anulowanie.ThrowIfCancellationRequested();
            }
        }

        return await wspolna.Wynik.Task.ConfigureAwait(false);
    }

    private void Odejdz(Trwajaca wspolna)
    {
        lock (_zamek)
        {
            wspolna.Czekajacy--;

            // The run is abandoned only when this was the last waiter and the run had not yet
            // completed.
            if (wspolna.Czekajacy > 0 || wspolna.Zakonczona)
            {
                return;
            }

            wspolna.Porzucona = true;

            if (ReferenceEquals(_trwajaca, wspolna))
            {
                _trwajaca = null;
            }
        }

        try
        {
            // Cancel is called after the lock is released, so callbacks registered on the token do
            // not run while the lock is held.
            wspolna.Anulowanie.Cancel();
        }
        catch (AggregateException)
        {
            // Zaplanowane wywołania zwrotne rejestracji nie wpływają na decyzję porzucania.
        }
    }

    private sealed class Trwajaca
    {
        public Trwajaca(string klucz)
        {
            Klucz = klucz;
        }

        public TaskCompletionSource<T> Wynik { get; } =
            new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public CancellationTokenSource Anulowanie { get; } = new CancellationTokenSource();

        public string Klucz { get; }
        public int Czekajacy { get; set; }
        public bool Zakonczona { get; set; }
        public bool Porzucona { get; set; }
    }
}
