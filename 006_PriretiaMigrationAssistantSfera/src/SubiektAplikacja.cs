using System;
using System.Runtime.InteropServices;
using Priretia.MigrationAssistant.Core.Execution;
using InsERT;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>
    /// Aplikacja handlowa na <see cref="Subiekt"/> - podmioty linii GT
    /// (Subiekt GT, Rachmistrz GT).
    /// </summary>
    internal sealed class SubiektAplikacja : IAplikacjaHandlowa, IDisposable
    {
        /// <summary>
        /// Holds the only reference this wrapper releases; set to null once released so a second
        /// Dispose does nothing.
        /// </summary>
        private Subiekt _subiekt;

        public SubiektAplikacja(Subiekt subiekt)
        {
            _subiekt = subiekt ?? throw new ArgumentNullException(nameof(subiekt));
        }

        public SuDokumentyManager Dokumenty => _subiekt.SuDokumentyManager;
        public KontrahenciManager Kontrahenci => _subiekt.KontrahenciManager;
        public TowaryManager Towary => _subiekt.TowaryManager;
        public FinManager Fin => _subiekt.FinManager;

        public string PodmiotNazwa => _subiekt.PodmiotNazwa;
        public string OperatorNazwa => _subiekt.OperatorNazwa;
        public string Wersja => _subiekt.WersjaTekst;

        /// <summary>
        /// Chowa okno Subiekta w sesji uruchomionej z oknem programu.
        /// </summary>
        public void UkryjOkno() => _subiekt.Okno.Widoczne = false;

        /// <summary>
        /// <c>Subiekt.Zakoncz</c> kończy pracę programu.
        /// </summary>
        public void Zakoncz() => _subiekt.Zakoncz();

        /// <summary>
        /// Releases the COM wrapper without ending the program; callers run Zakoncz first and both
        /// must run on the STA thread that created the object.
        /// </summary>
        public void Dispose()
        {
            if (_subiekt == null) return;
            Marshal.ReleaseComObject(_subiekt);
            _subiekt = null;
        }
    }
}
