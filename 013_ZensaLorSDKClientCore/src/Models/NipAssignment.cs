using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Przypisanie NIP-u do licencji (dla wielostanowiskowych).
    /// </summary>
    public class NipAssignment
    {
        /// <summary>ID przypisania w bazie.</summary>
        public int Id { get; set; }
        
        /// <summary>NIP przypisany do licencji.</summary>
        public string Nip { get; set; } = string.Empty;
        
        /// <summary>Nazwa firmy dla NIP-u (opcjonalnie).</summary>
        public string? CompanyName { get; set; }
        
        /// <summary>Data aktywacji przypisania.</summary>
        public DateTime ActivationDate { get; set; }
        
        /// <summary>Czy przypisanie jest aktywne.</summary>
        public bool IsActive { get; set; }
    }
}
