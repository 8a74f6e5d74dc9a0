/*
 * Records what logging out achieved on this workstation. The constructor clamps both backlog
 * counts to zero or more and turns a null reservation list into an empty one. WCalosci is
 * therefore true exactly when no reservations were given.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Co się stało z kontem na tym stanowisku po wylogowaniu.
    /// </summary>
    public sealed class WynikWylogowania
    {
        public WynikWylogowania(
            bool tokenUniewazniony,
            int zaleglosciWyslane,
            int zaleglosciZostaly,
            bool licencjaZdjeta,
            string[]? zastrzezenia = null)
        {
            TokenUniewaznionyNaSerwerze = tokenUniewazniony;
            ZaleglosciWyslane = Math.Max(0, zaleglosciWyslane);
            ZaleglosciZostaly = Math.Max(0, zaleglosciZostaly);
            LicencjaZdjeta = licencjaZdjeta;
            Zastrzezenia = zastrzezenia ?? Array.Empty<string>();
        }

        public bool TokenUniewaznionyNaSerwerze { get; }

        public int ZaleglosciWyslane { get; }

        public int ZaleglosciZostaly { get; }

        public bool LicencjaZdjeta { get; }

        public string[] Zastrzezenia { get; }

        public bool WCalosci => Zastrzezenia.Length == 0;

        /// <summary>
        /// Settable after construction and not set by the constructor, so it stays false unless
        /// assigned.
        /// </summary>
        public bool KluczStanowiskaZostal { get; set; }
    }
}
