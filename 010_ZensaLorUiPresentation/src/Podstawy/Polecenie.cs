/*
 * Asynchronous command for UI binding that runs one piece of work at a time. While the work runs,
 * Trwa is true, CanExecute returns false and both change events fire. Each run gets a fresh
 * cancellation source, which Anuluj signals.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ZensaLor.Ui.Presentation.Podstawy
{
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

            // The parameterless form is wrapped, so both constructors share one delegate that
            // ignores the command parameter.
            _praca = (_, anulowanie) => praca(anulowanie);
            _czyMozna = czyMozna;
        }

        public Polecenie(Func<object?, CancellationToken, Task> praca, Func<bool>? czyMozna = null)
        {
            _praca = praca ?? throw new ArgumentNullException(nameof(praca));
            _czyMozna = czyMozna;
        }

        public event EventHandler? CanExecuteChanged;

        public event EventHandler? StanTrwaniaZmieniony;

        public bool Trwa
        {
            get => _trwa;
            // Changing the flag raises CanExecuteChanged before StanTrwaniaZmieniony, so bound
            // controls turn off during a run and come back afterwards.
            private set
            {
                if (_trwa == value)
                {
                    return;
                }

                _trwa = value;
                OdswiezDostepnosc();
                StanTrwaniaZmieniony?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object? parametr)
        {
            return !Trwa && (_czyMozna == null || _czyMozna());
        }

        public void Execute(object? parametr)
        {
            // The returned task is discarded, so callers that need completion or exceptions must
            // await WykonajAsync instead.
            _ = WykonajAsync(parametr);
        }

        public async Task WykonajAsync(object? parametr = null)
        {
            // This check rejects a second start while a run is in progress, because Trwa stays
            // true until the finally block.
            if (!CanExecute(parametr))
            {
                return;
            }

            // The finished run's source is disposed before being replaced, so Anuluj always
            // targets the current run.
            _zrodloAnulowania?.Dispose();
            _zrodloAnulowania = new CancellationTokenSource();

            Trwa = true;
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so resetting Trwa raises
                // its events there. Cancellation ends the run quietly, while any other exception
                // reaches whoever awaits the task.
                await _praca(parametr, _zrodloAnulowania.Token).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Trwa = false;
            }
        }

        /// <summary>
        /// Does nothing when no run has started or cancellation was already requested.
        /// </summary>
        public void Anuluj()
        {
            var zrodlo = _zrodloAnulowania;
            if (zrodlo != null && !zrodlo.IsCancellationRequested)
            {
                zrodlo.Cancel();
            }
        }

        public void OdswiezDostepnosc()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _zrodloAnulowania?.Dispose();
            _zrodloAnulowania = null;
        }
    }
}
