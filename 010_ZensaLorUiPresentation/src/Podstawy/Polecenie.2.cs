/*
 * Wraps an asynchronous delegate as an `ICommand` that UI controls can bind to. `CanExecute` is
 * false while a run is in progress, or when the optional predicate says no. `WykonajAsync` creates
 * a new cancellation source for each run and sets `Trwa` around the work, which raises both
 * `CanExecuteChanged` and `StanTrwaniaZmieniony`. `Anuluj` signals the token of the current run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ZensaLor.Ui.Presentation.Podstawy
{
    /// <summary>
    /// Polecenie asynchroniczne z blokadą podwójnego wykonania i automatyczną dostępnością.
    /// </summary>
    public sealed class Polecenie : ICommand, IDisposable
    {
        private readonly Func<object?, CancellationToken, Task> _praca;
        private readonly Func<bool>? _czyMozna;
        private CancellationTokenSource? _zrodloAnulowania;
        private bool _trwa;

        public Polecenie(Func<CancellationToken, Task> praca, Func<bool>? czyMozna = null)
        {
            if (praca == null)
            {
                throw new ArgumentNullException(nameof(praca));
            }

            // The overload whose work takes no parameter is adapted to the two-argument shape by
            // dropping the command parameter, so `WykonajAsync` only ever calls one delegate form.
            _praca = (_, anulowanie) => praca(anulowanie);
            _czyMozna = czyMozna;
        }

        public Polecenie(Func<object?, CancellationToken, Task> praca, Func<bool>? czyMozna = null)
        {
            _praca = praca ?? throw new ArgumentNullException(nameof(praca));
            _czyMozna = czyMozna;
        }

        public event EventHandler? CanExecuteChanged;

        /// <summary>Czy trwa wykonanie.</summary>
        public bool Trwa
        {
            get => _trwa;
            private set
            {
                // The equal-value guard stops repeated notifications when `Trwa` is set to the
                // value it already has.
                if (_trwa == value)
                {
                    return;
                }

                _trwa = value;
                // Raising `CanExecuteChanged` here makes bound controls disable while the work
                // runs and re-enable once `Trwa` returns to false.
                OdswiezDostepnosc();
                StanTrwaniaZmieniony?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler? StanTrwaniaZmieniony;

        public bool CanExecute(object? parametr) => !Trwa && (_czyMozna == null || _czyMozna());

        /// <summary>
        /// `ICommand.Execute` cannot be awaited, so the task is discarded; callers that need
        /// completion or errors should await `WykonajAsync` directly.
        /// </summary>
        public void Execute(object? parametr) => _ = WykonajAsync(parametr);

        public async Task WykonajAsync(object? parametr = null)
        {
            // This check blocks double execution: a call made while `Trwa` is true returns at once
            // without starting the work.
            if (!CanExecute(parametr))
            {
                return;
            }

            // The previous run's source is disposed and replaced, so `Anuluj` always targets the
            // run started last.
            _zrodloAnulowania?.Dispose();
            _zrodloAnulowania = new CancellationTokenSource();
            Trwa = true;

            try
            {
                // `ConfigureAwait(true)` resumes on the captured context, so the `Trwa` setter in
                // `finally` raises its events there.
                await _praca(parametr, _zrodloAnulowania.Token).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // Anulowanie przez użytkownika nie jest błędem.
            }
            finally
            {
                // Runs after success, cancellation and error alike, so the command becomes
                // available again in every case.
                Trwa = false;
            }
        }

        public void Anuluj()
        {
            // Before the first run the source is null and this does nothing; a second `Anuluj` on
            // the same run also does nothing.
            if (_zrodloAnulowania is { IsCancellationRequested: false })
            {
                _zrodloAnulowania.Cancel();
            }
        }

        public void OdswiezDostepnosc() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public void Dispose()
        {
            _zrodloAnulowania?.Dispose();
            _zrodloAnulowania = null;
        }
    }
}
