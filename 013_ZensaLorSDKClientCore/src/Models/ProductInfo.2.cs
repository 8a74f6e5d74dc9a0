using System.Collections.Generic;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Informacje o produkcie (do wyświetlania w programie).
    /// </summary>
    public class ProductInfo
    {
        /// <summary>ID w bazie (dla dostawców).</summary>
        public int Id { get; set; }
        
        /// <summary>Nazwa wewnętrzna.</summary>
        public string InternalName { get; set; } = string.Empty;
        
        /// <summary>Nazwa wyświetlana.</summary>
        public string DisplayName { get; set; } = string.Empty;
        
        /// <summary>Opis produktu.</summary>
        public string? Description { get; set; }
        
        /// <summary>URL ikony produktu.</summary>
        public string? IconUrl { get; set; }

        /// <summary>Czy produkt jest aktywny (sprzedawany).</summary>
        public bool IsActive { get; set; }
        
        /// <summary>Strategia licencjonowania: per-nip (Multi-NIP) lub operation-package.</summary>
        public string? LicensingStrategy { get; set; }
        
        /// <summary>Dostępne plany/poziomy z cenami i uprawnieniami.</summary>
        public List<TierInfo> Tiers { get; set; } = new List<TierInfo>();
        
        /// <summary>Dostępne wersje programu.</summary>
        public List<VersionInfo> Versions { get; set; } = new List<VersionInfo>();
    }
}
