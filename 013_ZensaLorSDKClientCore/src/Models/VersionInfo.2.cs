using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wersja programu.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>ID w bazie.</summary>
        public int Id { get; set; }

        /// <summary>Numer wersji.</summary>
        public string VersionNumber { get; set; } = string.Empty;

        /// <summary>Data wydania.</summary>
        public DateTime ReleaseDate { get; set; }

        /// <summary>Czy to bieżąca wersja.</summary>
        public bool IsCurrent { get; set; }

        /// <summary>Informacje o zmianach w wersji.</summary>
        public string? ReleaseNotes { get; set; }
    }
}
