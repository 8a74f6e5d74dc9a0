using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using Models = ZensaLor.SDK.Client.Core.Models;

namespace ZensaLor.SDK.Client.Core.Core
{
    /// <summary>
    /// Kontrakt klienta licencji SDK.
    /// </summary>
    public interface ILicenseClient : IDisposable
    {
        /// <summary>Nazwa programu.</summary>
        string ProgramName { get; }

        /// <summary>Zdarzenie zmiany stanu licencji.</summary>
        event EventHandler<Models.LicenseStateChangedEventArgs> LicenseStateChanged;

        /// <summary>Sprawdza licencję.</summary>
        Task<Models.ValidationResult> ValidateLicenseAsync(string nip = null, CancellationToken cancellationToken = default);

        /// <summary>Aktywuje licencję podanym kluczem.</summary>
        Task<Models.ActivationResult> ActivateLicenseAsync(string licenseKey, string nip = null, string databaseName = null, string insertProgram = null, CancellationToken cancellationToken = default);

        /// <summary>Aktywuje licencję wskazaną z konta klienta.</summary>
        Task<Models.ActivationResult> AktywujZKontaAsync(string tokenKonta, int idLicencji, string nip = null, string databaseName = null, string insertProgram = null, CancellationToken cancellationToken = default);

        /// <summary>Pobiera licencję z serwera i zapisuje ją w lokalnym cache.</summary>
        Task<Models.ValidationResult> FetchAndCacheLicenseAsync(string licenseKey, string nip = null, CancellationToken cancellationToken = default);

        /// <summary>Odczytuje cache licencji.</summary>
        Task<Models.LicenseInfo> GetCachedLicenseAsync(CancellationToken cancellationToken = default);

        /// <summary>Synchronizuje dane zebrane offline.</summary>
        Task SyncOfflineDataAsync(CancellationToken cancellationToken = default);

        /// <summary>Usuwa cache licencji.</summary>
        Task ClearCacheAsync(CancellationToken cancellationToken = default);

        /// <summary>Zgłasza cofnięcie zegara.</summary>
        Task<ZgloszenieNaruszeniaResult> ZglosCofniecieZegaraAsync(string licenseKey, string trescZgloszeniaJson, CancellationToken cancellationToken = default);

        /// <summary>Odczytuje stan blokady po cofnięciu zegara.</summary>
        Task<StanBlokadyZegaraResult> StanBlokadyZegaraAsync(string licenseKey, CancellationToken cancellationToken = default);

        /// <summary>Zwraca odcisk stanowiska.</summary>
        string OdciskStanowiska();

        /// <summary>Oblicza wiek ostatniej udanej synchronizacji.</summary>
        Task<int> GetDaysSinceLastSyncAsync(CancellationToken cancellationToken = default);

        /// <summary>Sprawdza dostęp do funkcji.</summary>
        Task<Models.DostepDoFunkcji> SprawdzDostepDoFunkcjiAsync(string kodFunkcji, CancellationToken cancellationToken = default);

        /// <summary>Zwraca wynik dostępu do funkcji.</summary>
        Task<bool> CanUseFeatureAsync(string featureCode, CancellationToken cancellationToken = default);

        /// <summary>Zwraca stan użycia funkcji.</summary>
        Task<Models.FeatureInfo> GetFeatureUsageAsync(string featureCode, CancellationToken cancellationToken = default);

        /// <summary>Podbija licznik zużycia w pamięci.</summary>
        Task<bool> PodbijZuzycieWPamieciAsync(string featureCode, int quantity = 1, CancellationToken cancellationToken = default);

        /// <summary>Rejestruje zużycie funkcji.</summary>
        Task<Api.ConsumeFeatureResult> ConsumeFeatureApiAsync(string featureCode, int quantity = 1, string nip = null, CancellationToken cancellationToken = default, string idempotencyKey = null);

        /// <summary>Rejestruje zużycie rozbite w tokenach.</summary>
        Task<Api.ConsumeFeatureResult> ConsumeFeatureTokensApiAsync(string featureCode, Models.ZuzycieTokenow tokens, string nip = null, CancellationToken cancellationToken = default, string idempotencyKey = null);

        /// <summary>Pobiera funkcje licencji wraz z użyciem.</summary>
        Task<List<Api.FeatureUsageInfo>> GetLicenseFeaturesAsync(string licenseKey, string nip = null, CancellationToken cancellationToken = default);

        /// <summary>Pobiera aktywne poświadczenia Bedrock.</summary>
        Task<Models.BedrockCredentials?> GetActiveBedrockKeyAsync(CancellationToken cancellationToken = default);

        /// <summary>Pobiera aktywne prompty Bedrock dla funkcji.</summary>
        Task<List<Models.BedrockPrompt>> GetBedrockPromptsAsync(string featureCode, CancellationToken cancellationToken = default);
    }
}
