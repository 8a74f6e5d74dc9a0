using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wynik rozliczenia z serwerem operacji zapisanych bez połączenia.
    /// </summary>
    public sealed class WynikRozliczeniaZaleglosci
    {
        /// <summary>
        /// Only przyjete is required; the other counts default to 0.
        /// </summary>
        public WynikRozliczeniaZaleglosci(int przyjete, int odrzucone = 0, int niewyslane = 0)
        {
            // Liczby ujemne traktujemy jak zero.
            Przyjete = Math.Max(0, przyjete);
            // Negative counts are clamped to 0, so BylyOdrzucone and ToString never see them.
            Odrzucone = Math.Max(0, odrzucone);
            Niewyslane = Math.Max(0, niewyslane);
        }

        /// <summary>Operacje przyjęte przez serwer.</summary>
        public int Przyjete { get; }

        /// <summary>Operacje odrzucone przez serwer.</summary>
        public int Odrzucone { get; }

        /// <summary>Operacje, które zostały w buforze.</summary>
        public int Niewyslane { get; }

        /// <summary>Czy serwer odrzucił którąś operację.</summary>
        public bool BylyOdrzucone => Odrzucone > 0;

        /// <summary>Wynik pusty - nic nie rozliczono.</summary>
        public static WynikRozliczeniaZaleglosci Nic => new WynikRozliczeniaZaleglosci(0);

        public override string ToString()
        {
            // Zero counts for rejected and unsent are left out, so a full success reads only
            // "rozliczono N oper.".
            string tresc = "rozliczono " + Przyjete + " oper.";
            if (Odrzucone > 0) tresc += ", odrzucono " + Odrzucone;
            if (Niewyslane > 0) tresc += ", zostalo w buforze " + Niewyslane;
            return tresc;
        }
    }
}
