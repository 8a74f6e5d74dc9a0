using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>Komenda synchroniczna z ręcznym sygnalizowaniem zmiany. Wyjątek akcji idzie w górę.</summary>
    public sealed class RelayCommand : ICommand
    {
        private readonly Action<object?> _akcja;
        private readonly Func<object?, bool>? _mozna;

        public RelayCommand(Action akcja, Func<bool>? mozna = null)
        {
            if (akcja is null) throw new ArgumentNullException(nameof(akcja));
            // The parameterless form is wrapped so both constructors share one stored delegate
            // shape.
            _akcja = _ => akcja();
            _mozna = mozna is null ? null : (Func<object?, bool>)(_ => mozna());
        }

        public RelayCommand(Action<object?> akcja, Func<object?, bool>? mozna = null)
        {
            _akcja = akcja ?? throw new ArgumentNullException(nameof(akcja));
            _mozna = mozna;
        }

        public event EventHandler? CanExecuteChanged;

        /// <summary>
        /// With no condition given the command is always available.
        /// </summary>
        public bool CanExecute(object? parameter) => _mozna is null || _mozna(parameter);
        public void Execute(object? parameter) => _akcja(parameter);

        /// <summary>Wymusza ponowną ocenę dostępności (np. po zmianie parametrów lub wyborze zadania).</summary>
        public void Odswiez() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Komenda asynchroniczna: nie uruchomi się dwa razy naraz, blokuje się na czas pracy,
    /// anulowanie (<see cref="OperationCanceledException"/>) kończy ją bez błędu.
    /// </summary>
    public sealed class AsyncRelayCommand : ICommand
    {
        private readonly Func<Task> _akcja;
        private readonly Func<bool>? _mozna;
        private readonly Action<Exception>? _obslugaBledu;
        private bool _wtoku;

        public AsyncRelayCommand(Func<Task> akcja, Func<bool>? mozna = null,
            Action<Exception>? obslugaBledu = null)
        {
            _akcja = akcja ?? throw new ArgumentNullException(nameof(akcja));
            _mozna = mozna;
            _obslugaBledu = obslugaBledu;
        }

        public event EventHandler? CanExecuteChanged;

        public bool WToku
        {
            get => _wtoku;
            private set
            {
                _wtoku = value;
                // Each change of the running flag raises CanExecuteChanged, so bound buttons
                // disable at start and re-enable at the end.
                Odswiez();
            }
        }

        /// <summary>
        /// A running command is not available, whatever the condition says.
        /// </summary>
        public bool CanExecute(object? parameter)
            => !_wtoku && (_mozna is null || _mozna());

        public async void Execute(object? parameter)
        {
            // The check is repeated because Execute can be called directly, bypassing a disabled
            // button.
            if (!CanExecute(parameter)) return;
            WToku = true;
            try
            {
                await _akcja();
            }
            catch (OperationCanceledException)
            {
                // Anulowanie zadania to stan końcowy, nie błąd.
            }
            catch (Exception e)
            {
                // Bez obsługi błędu wyjątek idzie dalej.
                if (_obslugaBledu is null) throw;
                // A handled error ends the command normally; the finally block still clears the
                // running flag.
                _obslugaBledu(e);
            }
            finally
            {
                // The flag is cleared on success, cancellation and error alike, so the command
                // never stays locked.
                WToku = false;
            }
        }

        public void Odswiez() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
