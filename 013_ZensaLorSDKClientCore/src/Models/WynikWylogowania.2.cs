using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wynik wylogowania.
    /// </summary>
    public sealed class WynikWylogowania
    {
        /// <summary>
        /// A null list of reservations becomes empty, so WCalosci never has to handle null.
        /// </summary>
        public WynikWylogowania(bool tokenUniewazniony, int zaleglosciWyslane,
                                int zaleglosciZostaly, bool licencjaZdjeta,
                                string[]? zastrzezenia = null)
        {
            TokenUniewaznionyNaSerwerze = tokenUniewazniony;
            // Negative counts are clamped to 0, as in WynikRozliczeniaZaleglosci.
            ZaleglosciWyslane = Math.Max(0, zaleglosciWyslane);
            ZaleglosciZostaly = Math.Max(0, zaleglosciZostaly);
            LicencjaZdjeta = licencjaZdjeta;
            // Success is judged only by the reservations list; the token and licence flags do not
            // affect WCalosci.
            Zastrzezenia = zastrzezenia ?? new string[0];
        }

        /// <summary>
        /// Czy token unieważniono na serwerze.
        /// </summary>
        public bool TokenUniewaznionyNaSerwerze { get; }

        /// <summary>Ile zaległych operacji wysłano.</summary>
        public int ZaleglosciWyslane { get; }

        /// <summary>Ile zaległych operacji zostało.</summary>
        public int ZaleglosciZostaly { get; }

        /// <summary>Czy licencja została zdjęta.</summary>
        public bool LicencjaZdjeta { get; }

        /// <summary>Zastrzeżenia do przebiegu wylogowania.</summary>
        public string[] Zastrzezenia { get; }

        /// <summary>Czy wszystko się udało.</summary>
        public bool WCalosci => Zastrzezenia.Length == 0;
    }
}
