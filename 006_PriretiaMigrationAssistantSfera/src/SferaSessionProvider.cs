/*
 * Holds at most one SferaSession for the settings it was built with. It opens the session on the
 * first request and reopens it when the previous one is no longer logged in. A lock serializes
 * access, so concurrent callers wait for a single login. It also tracks whether the last open
 * failed for licence reasons, and raises ZmianaLicencjiSfery only when that state flips.
 */
using System;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>
    /// Leniwa, <b>współdzielona</b> sesja Sfery.
    /// <para>
    /// Otwierana przy pierwszym użyciu i zamykana przez <see cref="Zamknij"/>.
    /// </para>
    /// </summary>
    public sealed class SferaSessionProvider : ISferaSessionProvider
    {
        private readonly SferaSettings _ustawienia;
        private SferaSession _sesja;
        private readonly object _zamek = new object();

        public SferaSessionProvider(SferaSettings ustawienia)
        {
            _ustawienia = ustawienia ?? throw new ArgumentNullException(nameof(ustawienia));
        }

        public bool Otwarta => _sesja != null && _sesja.Zalogowana;

        public bool BrakLicencjiSfery { get; private set; }

        public event EventHandler ZmianaLicencjiSfery;

        public ISferaSession Sesja(ITaskLogger log)
        {
            // Zdarzenie podnoszone poza zamkiem: subskrybent może wołać Sesja() ponownie.
            var zmianaLicencji = false;
            try
            {
            lock (_zamek)
            {
                // A session that is no longer logged in is disposed before a new one is opened, so
                // its STA thread does not linger.
                if (_sesja != null && _sesja.Zalogowana) return _sesja;

                if (_sesja != null)
                {
                    _sesja.Dispose();
                    _sesja = null;
                }

                try
                {
                    _sesja = SferaSession.Otworz(_ustawienia, log);
                }
                catch (Exception ex) when (SferaSession.ToBrakLicencji(ex))
                {
                    // zmianaLicencji is true only on a transition: the first licence failure after
                    // a success or at start, or the first success after a licence failure.
                    // Failures not caused by the licence leave BrakLicencjiSfery unchanged and
                    // raise no event.
                    zmianaLicencji = !BrakLicencjiSfery;
                    BrakLicencjiSfery = true;
                    throw;
                }

                zmianaLicencji = BrakLicencjiSfery;
                BrakLicencjiSfery = false;
                return _sesja;
            }
            }
            finally
            {
                if (zmianaLicencji) ZmianaLicencjiSfery?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Zamyka współdzieloną sesję przy końcu pracy.</summary>
        public void Zamknij()
        {
            lock (_zamek)
            {
                // Nothing to close when no session was ever opened or it was already closed; a
                // later Sesja call opens a fresh one.
                if (_sesja == null) return;
                _sesja.Dispose();
                _sesja = null;
            }
        }

        public void Dispose() => Zamknij();
    }
}
