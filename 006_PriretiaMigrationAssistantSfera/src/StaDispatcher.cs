using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Priretia.MigrationAssistant.Sfera;

/// <summary>
/// Wątek STA z pompą wiadomości komponentów COM sesji Sfery.
/// </summary>
/// <remarks>
/// Każde wywołanie COM sesji musi wracać na ten sam wątek. <see cref="WykonajAsync{T}"/>
/// przekazuje pracę z innego wątku do kolejki, a wątek STA wykonuje ją kolejno.
/// Kolejka jest nieograniczona.
/// </remarks>
public sealed class StaDispatcher : IDisposable
{
    /// <summary>
    /// Unbounded queue: Add never blocks on capacity and only throws once CompleteAdding has been
    /// called.
    /// </summary>
    private readonly BlockingCollection<Action> _kolejka = new();

    /// <summary>
    /// Set by the loop thread once it is running, so the constructor does not return before the STA
    /// thread exists.
    /// </summary>
    private readonly ManualResetEventSlim _gotowy = new(false);
    private readonly Thread _watek;
    private bool _zwolniony;

    public StaDispatcher(string nazwa = "Sfera-STA")
    {
        _watek = new Thread(Petla)
        {
            Name = nazwa,
            IsBackground = true
        };
        // The apartment state must be set before Start; setting it afterwards has no effect on a
        // running thread.
        _watek.SetApartmentState(ApartmentState.STA);
        _watek.Start();

        // Czeka bez limitu, aż wątek STA wystartuje.
        _gotowy.Wait();
    }

    /// <summary>Identyfikator wątku, w którym żyje sesja Sfery.</summary>
    public int WatekId => _watek.ManagedThreadId;

    /// <summary>Czy bieżący wątek jest wątkiem sesji.</summary>
    public bool NaWlasnymWatku => Thread.CurrentThread.ManagedThreadId == _watek.ManagedThreadId;

    /// <summary>
    /// Wykonuje pracę w wątku STA sesji i oddaje jej wynik. Wyjątek z pracy dociera do
    /// wywołującego przez zwrócone zadanie.
    /// </summary>
    public Task<T> WykonajAsync<T>(Func<T> praca, CancellationToken ct)
    {
        if (praca is null)
        {
            throw new ArgumentNullException(nameof(praca));
        }

        SprawdzStan();

        // Queuing from the STA thread itself would deadlock any caller that waits on the task,
        // because the only consumer is the thread doing the waiting.
        if (NaWlasnymWatku)
        {
            // Wywołanie z wątku sesji wykonuje pracę od razu, bez kolejki.
            try
            {
                return Task.FromResult(praca());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        // RunContinuationsAsynchronously keeps awaiting code from resuming inline on the STA
        // thread and holding up the queue.
        var zrodlo = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // A token that cannot be cancelled gets no registration; disposing the default
        // registration is a no-op.
        var rejestracja = ct.CanBeCanceled
            ? ct.Register(() => zrodlo.TrySetCanceled(ct))
            : default;

        try
        {
            // Add can race with Dispose: the check in SprawdzStan can pass and CompleteAdding can
            // still win, which is the InvalidOperationException handled below.
            _kolejka.Add(() =>
            {
                try
                {
                    // Praca anulowana przed wykonaniem nie jest już uruchamiana.
                    if (ct.IsCancellationRequested)
                    {
                        // The task may already be cancelled through the registration; TrySet keeps
                        // the second completion from throwing.
                        zrodlo.TrySetCanceled(ct);
                        return;
                    }

                    // RunContinuationsAsynchronously - kontynuacje nie wykonują się na wątku STA.
                    zrodlo.TrySetResult(praca());
                }
                catch (Exception ex)
                {
                    zrodlo.TrySetException(ex);
                }
                finally
                {
                    // The registration is released only after the work has run, so the cancel
                    // callback cannot outlive the job.
                    rejestracja.Dispose();
                }
            });
        }
        catch (InvalidOperationException)
        {
            // Kolejka została zamknięta w trakcie dodawania zlecenia.
            rejestracja.Dispose();
            // A closed queue is reported through the returned task, so callers see the same
            // failure path as for an exception in the work.
            zrodlo.TrySetException(new ObjectDisposedException("StaDispatcher", "Wątek STA sesji Sfery został zamknięty w trakcie zlecenia."));
        }

        return zrodlo.Task;
    }

    /// <summary>Wykonuje pracę bez wyniku (np. zwolnienie komponentu COM).</summary>
    public Task WykonajAsync(Action praca, CancellationToken ct)
    {
        if (praca is null)
        {
            throw new ArgumentNullException(nameof(praca));
        }

        return WykonajAsync(() =>
        {
            praca();
            return true;
        }, ct);
    }

    /// <summary>
    /// Wykonuje pracę w wątku STA sesji i synchronicznie czeka na jej zakończenie.
    /// Wyjątek z pracy jest zgłaszany ponownie w wątku wywołującym.
    /// </summary>
    /// <param name="praca">Praca do wykonania w wątku STA.</param>
    /// <param name="limit">
    /// Limit czekania. Domyślnie 120 s. Po przekroczeniu - sygnał, że wywołanie Sfery
    /// nie wraca, najczęściej dlatego, że Subiekt GT czeka na kliknięcie w oknie
    /// (hasło operatora, licencja, okno o aktualizacji).
    /// </param>
    public void WykonajTeraz(Action praca, TimeSpan? limit = null)
    {
        if (praca is null)
        {
            throw new ArgumentNullException(nameof(praca));
        }

        // Runs inline on the STA thread: waiting on zrobione from here would block the only thread
        // that could set it.
        if (NaWlasnymWatku)
        {
            praca();
            return;
        }

        SprawdzStan();

        var ile = limit ?? TimeSpan.FromSeconds(120);

        // If the wait times out, this event is disposed while the job is still queued, and a later
        // Set can throw ObjectDisposedException; the loop's catch absorbs that.
        using var zrobione = new ManualResetEventSlim(false);

        // Bez anulowania - czekanie ogranicza wyłącznie limit.
        Exception? blad = null;
        _kolejka.Add(() =>
        {
            try
            {
                praca();
            }
            catch (Exception ex)
            {
                blad = ex;
            }
            finally
            {
                zrobione.Set();
            }
        });

        // A timeout does not stop the work; it still runs on the STA thread later and its error is
        // lost.
        if (!zrobione.Wait(ile))
        {
            throw new TimeoutException(
                $"Wywołanie Sfery nie wróciło w {ile.TotalSeconds.ToString("0", System.Globalization.CultureInfo.InvariantCulture)} s. Najczęstsza przyczyna: Subiekt GT czeka na kliknięcie w oknie (hasło operatora, licencja Sfery, komunikat o aktualizacji).");
        }

        if (blad is not null)
        {
            // Rethrowing the captured exception resets its stack trace to this line.
            throw blad;
        }
    }

    /// <summary>
    /// Zamyka kolejkę i czeka do 30 s na zakończenie wątku STA; zasoby kolejki są
    /// zwalniane tylko wtedy, gdy wątek zdążył się zakończyć.
    /// </summary>
    public void Dispose()
    {
        // Not thread-safe: two concurrent Dispose calls can both pass this check.
        if (_zwolniony)
        {
            return;
        }

        _zwolniony = true;
        _kolejka.CompleteAdding();

        // Zamknięcie kolejki nie przerywa wywołania przekazanego do wątku w biegu.
        if (!_watek.Join(TimeSpan.FromSeconds(30)))
        {
            // After a failed join the queue and event are left undisposed on purpose, because the
            // still-running thread uses them.
            return;
        }

        _kolejka.Dispose();
        _gotowy.Dispose();
    }

    private void SprawdzStan()
    {
        if (_zwolniony || _kolejka.IsAddingCompleted)
        {
            throw new ObjectDisposedException(nameof(StaDispatcher), "Wątek STA sesji Sfery został zamknięty.");
        }
    }

    private void Petla()
    {
        // Set before the loop starts, so the constructor is released even if the first job never
        // returns.
        _gotowy.Set();

        // Pobiera zlecenia, dopóki kolejka nie zostanie zamknięta i opróżniona.
        foreach (var zlecenie in _kolejka.GetConsumingEnumerable())
        {
            try
            {
                zlecenie();
            }
            catch
            {
                // Błąd jednego zlecenia nie może zatrzymać pętli wątku sesji.
            }
        }
    }
}
