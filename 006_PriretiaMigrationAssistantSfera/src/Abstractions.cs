/*
 * Declares the ERP line enum and the two contracts the module uses to reach Sfera.
 * IAplikacjaHandlowa exposes the document, contractor, goods and finance managers with a few
 * descriptive strings. ISferaSessionProvider opens sessions per task logger and raises
 * ZmianaLicencjiSfery.
 */
using System;
using Priretia.MigrationAssistant.Core.Execution;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>Linia handlowa, do której wskazuje plik danych GT.</summary>
    public enum LiniaErp
    {
        /// <summary>
        /// Nieznana is listed first, so it is value 0, which is what an uninitialised LiniaErp
        /// holds.
        /// </summary>
        Nieznana,
        /// <summary>Subiekt GT.</summary>
        SubiektGt,
        /// <summary>Navireo.</summary>
        Navireo
    }

    /// <summary>Powłoka handlowa Sfery.</summary>
    internal interface IAplikacjaHandlowa : IDisposable
    {
        InsERT.SuDokumentyManager Dokumenty { get; }
        InsERT.KontrahenciManager Kontrahenci { get; }
        InsERT.TowaryManager Towary { get; }
        InsERT.FinManager Fin { get; }
        string PodmiotNazwa { get; }
        string OperatorNazwa { get; }
        string Wersja { get; }
        void UkryjOkno();
        void Zakoncz();
    }

    public interface ISferaSessionProvider : IDisposable
    {
        bool Otwarta { get; }
        bool BrakLicencjiSfery { get; }
        event EventHandler ZmianaLicencjiSfery;
        ISferaSession Sesja(ITaskLogger log);
        void Zamknij();
    }
}
