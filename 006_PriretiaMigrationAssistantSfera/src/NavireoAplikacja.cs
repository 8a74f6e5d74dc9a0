using System;
using System.Runtime.InteropServices;
using Priretia.MigrationAssistant.Core.Execution;
using InsERT;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>
    /// Aplikacja handlowa na <see cref="_Navireo"/> - podmioty linii Quattro
    /// (Navireo, Navireo Start). Uruchamiana tylko sesją w tle.
    /// </summary>
    internal sealed class NavireoAplikacja : IAplikacjaHandlowa, IDisposable
    {
        /// <summary>
        /// Released in Dispose and then nulled, so Dispose may be called more than once.
        /// </summary>
        private _Navireo _navireo;

        public NavireoAplikacja(_Navireo navireo)
        {
            _navireo = navireo ?? throw new ArgumentNullException(nameof(navireo));
        }

        public SuDokumentyManager Dokumenty => _navireo.SuDokumentyManager;
        public KontrahenciManager Kontrahenci => _navireo.KontrahenciManager;
        public TowaryManager Towary => _navireo.TowaryManager;
        public FinManager Fin => _navireo.FinManager;

        public string PodmiotNazwa => _navireo.PodmiotNazwa;
        public string OperatorNazwa => _navireo.OperatorNazwa;
        public string Wersja => _navireo.Wersja;

        /// <summary>Sesja w tle nie ma okna do schowania.</summary>
        public void UkryjOkno()
        {
            // brak obiektu Okno w tym interfejsie
        }

        public void Zakoncz() => _navireo.Zakoncz();

        /// <summary>
        /// Releases the COM reference only; ending the program is a separate call to Zakoncz, made
        /// on the same STA thread.
        /// </summary>
        public void Dispose()
        {
            if (_navireo == null) return;
            Marshal.ReleaseComObject(_navireo);
            _navireo = null;
        }
    }
}
