using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Co serwer licencji zrobił z zaległymi, zbuforowanymi zgłoszeniami zużycia.
    /// </summary>
    public sealed class WynikRozliczeniaZaleglosci
    {
        /// <summary>
        /// Negative counts are clamped to zero, e.g. (-2, 1) gives 0 accepted and 1 rejected.
        /// </summary>
        public WynikRozliczeniaZaleglosci(int przyjete, int odrzucone = 0, int niewyslane = 0)
        {
            Przyjete = Math.Max(0, przyjete);
            Odrzucone = Math.Max(0, odrzucone);
            Niewyslane = Math.Max(0, niewyslane);
        }

        public int Przyjete { get; }

        public int Odrzucone { get; }

        /// <summary>
        /// Operacje nie doszły do serwera (brak sieci po drodze).
        /// </summary>
        public int Niewyslane { get; }

        public bool BylyOdrzucone => Odrzucone > 0;

        /// <summary>
        /// A new instance on every read.
        /// </summary>
        public static WynikRozliczeniaZaleglosci Nic => new(0, 0, 0);

        /// <summary>
        /// Zero parts are left out, e.g. (5, 2, 0) gives "rozliczono 5 oper., odrzucono 2".
        /// </summary>
        public override string ToString()
        {
            var opis = "rozliczono " + Przyjete + " oper.";
            if (Odrzucone > 0) opis += ", odrzucono " + Odrzucone;
            if (Niewyslane > 0) opis += ", zostalo w buforze " + Niewyslane;
            return opis;
        }
    }
}
