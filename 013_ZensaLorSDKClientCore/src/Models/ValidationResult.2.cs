using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wynik walidacji licencji.
    /// </summary>
    public class ValidationResult
    {
        // === Status walidacji ===
        
        /// <summary>Czy walidacja zakończyła się sukcesem.</summary>
        public bool IsValid { get; set; }
        
        /// <summary>Status licencji wewnątrz wyniku.</summary>
        public LicenseStatus Status { get; set; }
        
        // === Podstawowe informacje ===
        
        /// <summary>Informacje o licencji.</summary>
        public LicenseInfo? License { get; set; }
        
        /// <summary>Kod błędu.</summary>
        public string? ErrorCode { get; set; }
        
        /// <summary>Opis błędu.</summary>
        public string? ErrorMessage { get; set; }
        
        // === Informacje o synchronizacji ===
        
        /// <summary>Dni od ostatniej synchronizacji z serwerem licencji.</summary>
        public int DaysSinceLastSync { get; set; }
        
        /// <summary>Dni do wygaśnięcia licencji.</summary>
        public int DaysUntilExpiration { get; set; }
        
        /// <summary>Czy wymagana jest synchronizacja z serwerem licencji.</summary>
        public bool RequiresSynchronization { get; set; }

        /// <summary>
        /// Czy serwer licencji nie odpowiedział.
        /// </summary>
        public bool ServerNieodpowiedzial { get; set; }

        /// <summary>Informacje o okresie karencji.</summary>
        public GracePeriodInfo? GracePeriod { get; set; }

        /// <summary>
        /// Czy weryfikacja odbyła się bez połączenia z serwerem.
        /// </summary>
        public bool IsOffline { get; set; }

        /// <summary>
        /// Maksymalna liczba dni pracy bez połączenia.
        /// </summary>
        public int OfflineMaxDays { get; set; }

        /// <summary>
        /// Pozostała liczba dni pracy bez połączenia.
        /// </summary>
        public int OfflineDaysRemaining { get; set; }

        /// <summary>
        /// Porównanie zegara komputera z niezależnym źródłem czasu, jeśli było dostępne.
        /// </summary>
        public ZegarOdniesienia? ZegarOdniesienia { get; set; }

        /// <summary>
        /// Czy licencja jest zablokowana (zablokowana, nieprawidłowa, zawieszona lub wygasła).
        /// </summary>
        public bool IsBlocked => Status == LicenseStatus.Blocked 
                                 || Status == LicenseStatus.Invalid 
                                 || Status == LicenseStatus.Suspended
                                 || Status == LicenseStatus.Expired;

        /// <summary>Czy wynik zawiera ostrzeżenie.</summary>
        public bool HasWarnings => Status == LicenseStatus.Warning;
        
        /// <summary>Tekst ostrzeżenia do pokazania użytkonikowi.</summary>
        public string? WarningMessage { get; set; }
        
        /// <summary>Czy pokazać okno dialogowe użytkownikowi.</summary>
        public bool ShouldShowDialog => HasWarnings || IsBlocked;
    }

    /// <summary>
    /// Informacje o okresie karencji.
    /// </summary>
    public class GracePeriodInfo
    {
        /// <summary>Pozostałe dni karencji.</summary>
        public int DaysRemaining { get; set; }
        
        /// <summary>Łączna liczba dni karencji.</summary>
        public int TotalDays { get; set; }
        
        /// <summary>Termin końca karencji.</summary>
        public DateTime Deadline { get; set; }
        
        /// <summary>Czy trwa okres karencji.</summary>
        public bool IsInGracePeriod => DaysRemaining > 0 && DaysRemaining <= TotalDays;

        /// <summary>Powód karencji.</summary>
        public string Reason { get; set; } = string.Empty;
    }
}
