using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Threading;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>
    /// Dziennik operacji zasilający okno dziennika. Wpisy trafiają z wątków pracy,
    /// więc dopisywanie idzie pod zamkiem zsynchronizowanym z kolekcją WPF.
    /// </summary>
    public sealed class UiLogger : ITaskLogger
    {
        /// <summary>
        /// The cap keeps only the newest 5000 entries in memory; older ones are removed from the
        /// front.
        /// </summary>
        private const int MaksWpisow = 5000;

        private readonly object _zamek = new object();

        public UiLogger(Dispatcher? dispatcher = null)
        {
            Wpisy = new ObservableCollection<LogWpis>();
            // Synchronization is turned on only when the logger is created on the dispatcher's own
            // thread; with no dispatcher the collection is not synchronized.
            if (dispatcher != null && dispatcher.CheckAccess())
                BindingOperations.EnableCollectionSynchronization(Wpisy, _zamek);
        }

        public ObservableCollection<LogWpis> Wpisy { get; }

        /// <summary>Identyfikator zadania dopisywany do wpisów.</summary>
        public string? IdZadania { get; set; }

        /// <summary>Zgłaszane po dopisaniu wpisu do dziennika.</summary>
        public event EventHandler<LogWpis>? Dopisano;

        public void Zapisz(LogPoziom poziom, string komunikat)
        {
            // Empty or whitespace-only messages are dropped without an entry or an event.
            if (string.IsNullOrWhiteSpace(komunikat)) return;
            // The time is taken before the lock, so entries waiting on it may go in out of time
            // order.
            var wpis = new LogWpis(DateTime.Now, poziom, IdZadania, komunikat);
            lock (_zamek)
            {
                Wpisy.Add(wpis);
                while (Wpisy.Count > MaksWpisow) Wpisy.RemoveAt(0);
            }
            // The event is raised outside the lock, on the writing thread, so handlers that touch
            // the UI must marshal it themselves.
            Dopisano?.Invoke(this, wpis);
        }

        public void Wyczysc()
        {
            // Clearing takes the same lock as writing, so it cannot interleave with an add and
            // trim.
            lock (_zamek) Wpisy.Clear();
        }
    }
}
