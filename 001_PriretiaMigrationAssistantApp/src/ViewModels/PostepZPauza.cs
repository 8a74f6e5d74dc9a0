using System;
using System.Threading;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>
    /// Postęp operacji z obsługą pauzy: wątek raportujący czeka, dopóki pauza jest aktywna.
    /// Raport trafia do kontekstu synchronizacji z chwili utworzenia, a gdy go brak — wprost.
    /// </summary>
    public sealed class PostepZPauza : IProgress<TaskProgress>, IDisposable
    {
        private readonly SynchronizationContext? _kontekst;
        private readonly Action<TaskProgress> _raport;
        /// <summary>
        /// The event starts signalled, so reports pass through until Wstrzymaj is called.
        /// </summary>
        private readonly ManualResetEventSlim _brakPauzy = new ManualResetEventSlim(initialState: true);

        public PostepZPauza(Action<TaskProgress> raport)
        {
            _raport = raport ?? throw new ArgumentNullException(nameof(raport));
            // The context is captured in the constructor, so the object must be created on the UI
            // thread for reports to reach it.
            _kontekst = SynchronizationContext.Current;
        }

        public bool Wstrzymane => !_brakPauzy.IsSet;

        public void Wstrzymaj() => _brakPauzy.Reset();
        public void Wznow() => _brakPauzy.Set();

        public void Report(TaskProgress value)
        {
            // This blocks the reporting worker thread while paused; calling Report on the UI
            // thread during a pause would hang that thread.
            _brakPauzy.Wait();
            if (_kontekst is null) { _raport(value); return; }
            // Post does not wait, so the worker goes on before the UI has handled the report.
            _kontekst.Post(_ => _raport(value), null);
        }

        public void Dispose() => _brakPauzy.Dispose();
    }
}
