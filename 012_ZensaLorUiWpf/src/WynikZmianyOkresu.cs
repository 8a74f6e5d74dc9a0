#nullable enable
using System;

namespace ZensaLor.Ui.Wpf
{
    /// <summary>Result of starting a payment session: either an address or a refusal.</summary>
    public sealed class WynikZmianyOkresu
    {
        /// <summary>
        /// Only Gotowe and Odmowiono can build a result, and each sets exactly one of Adres and
        /// Odmowa to a non-null value. A null Adres therefore always means a refusal.
        /// </summary>
        private WynikZmianyOkresu(string? adres, string? odmowa)
        {
            Adres = adres;
            Odmowa = odmowa;
        }

        /// <summary>The payment address, when the session was created.</summary>
        public string? Adres { get; }

        /// <summary>The refusal message, when the session was not created.</summary>
        public string? Odmowa { get; }

        /// <summary>Creates a successful result with the given address.</summary>
        public static WynikZmianyOkresu Gotowe(string adres) =>
            new WynikZmianyOkresu(adres ?? throw new ArgumentNullException(nameof(adres)), null);

        /// <summary>Creates a refused result with the given message.</summary>
        public static WynikZmianyOkresu Odmowiono(string zdanie) =>
            new WynikZmianyOkresu(null, zdanie ?? throw new ArgumentNullException(nameof(zdanie)));
    }
}
