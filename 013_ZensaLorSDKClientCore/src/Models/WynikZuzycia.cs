/*
 * Describes the outcome of reporting feature usage to the license server as one StanZuzycia value
 * plus the feature code, quantity and text. Instances come only from the static factories, one per
 * state, and the derived flags read Stan or Powod. Work may continue in every state except a
 * refusal, and buffered or lost usage is marked as needing attention.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wynik zgłoszenia zużycia funkcji do serwera licencji.
    /// </summary>
    public sealed class WynikZuzycia
    {
        private WynikZuzycia(
            StanZuzycia stan,
            string kodFunkcji,
            int ilosc,
            string opis,
            int? pozostalo = null,
            PowodOdmowyZuzycia powod = PowodOdmowyZuzycia.Brak,
            string? kodOdmowy = null)
        {
            Stan = stan;
            // A null code or text becomes an empty string, so ToString and callers never meet null
            // there.
            KodFunkcji = kodFunkcji ?? string.Empty;
            Ilosc = ilosc;
            Opis = opis ?? string.Empty;
            Pozostalo = pozostalo;
            Powod = powod;
            KodOdmowy = kodOdmowy;
        }

        public StanZuzycia Stan { get; }

        public string KodFunkcji { get; }

        public int Ilosc { get; }

        public string Opis { get; }

        public int? Pozostalo { get; }

        public PowodOdmowyZuzycia Powod { get; }

        public string? KodOdmowy { get; }

        public bool LimitWyczerpany => Powod == PowodOdmowyZuzycia.LimitWyczerpany;

        /// <summary>
        /// Serwer potwierdził zużycie (zostało naliczone).
        /// </summary>
        public bool Rozliczone => Stan == StanZuzycia.Zgloszone;

        /// <summary>
        /// Od strony licencji można pracować dalej - wszystko poza odmową.
        /// </summary>
        public bool MoznaPracowacDalej => Stan != StanZuzycia.Odmowa;

        /// <summary>
        /// Zużycie utracone albo czeka w buforze na rozliczenie.
        /// </summary>
        public bool WymagaUwagi => Stan == StanZuzycia.Utracone || Stan == StanZuzycia.Zbuforowane;

        public static WynikZuzycia Zgloszone(
            string kodFunkcji,
            int ilosc,
            string opis,
            int? pozostalo = null)
            => new(StanZuzycia.Zgloszone, kodFunkcji, ilosc, opis, pozostalo);

        /// <summary>
        /// A refusal defaults its reason to Inny, while every other factory leaves Powod at Brak.
        /// LimitWyczerpany can therefore be true only for a refusal.
        /// </summary>
        public static WynikZuzycia Odmowa(
            string kodFunkcji,
            int ilosc,
            string opis,
            PowodOdmowyZuzycia powod = PowodOdmowyZuzycia.Inny,
            string? kodOdmowy = null,
            int? pozostalo = null)
            => new(StanZuzycia.Odmowa, kodFunkcji, ilosc, opis, pozostalo, powod, kodOdmowy);

        /// <summary>
        /// The text embeds the cause and the count. For example, cause "timeout" with 3 gives
        /// "serwer licencji nieosiągalny (timeout), 3 oper. czeka na rozliczenie w buforze".
        /// </summary>
        public static WynikZuzycia Zbuforowane(string kodFunkcji, int ilosc, string przyczyna)
            => new(
                StanZuzycia.Zbuforowane,
                kodFunkcji,
                ilosc,
                "serwer licencji nieosiągalny (" + przyczyna + "), " + ilosc + " oper. czeka na rozliczenie w buforze");

        public static WynikZuzycia Utracone(string kodFunkcji, int ilosc, string przyczyna)
            => new(StanZuzycia.Utracone, kodFunkcji, ilosc, przyczyna);

        /// <summary>
        /// Zużycie świadomie niezgłoszone. Wymaga powodu.
        /// </summary>
        public static WynikZuzycia Pominiete(string przyczyna, string? kodFunkcji = null, int ilosc = 0)
        {
            // A null, empty or whitespace reason throws ArgumentException. The feature code
            // defaults to an empty string and the quantity to 0.
            if (string.IsNullOrWhiteSpace(przyczyna))
                throw new ArgumentException(
                    "Pominięte zużycie wymaga powodu - bez niego jest tym samym milczeniem, od którego ten typ ucieka.",
                    nameof(przyczyna));

            return new(StanZuzycia.Pominiete, kodFunkcji ?? string.Empty, ilosc, przyczyna);
        }

        public override string ToString()
            => Stan + " (" + KodFunkcji + ", " + Ilosc + "): " + Opis;
    }
}
