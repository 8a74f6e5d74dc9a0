using System;
using System.Collections.Generic;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Znacznik miejsca pracy: kiedy je otwarto, ostatni sygnal zycia, zamkniecie,
    /// powiazanie z kontem i licencja, blokada oraz pokazane powiadomienia.
    /// </summary>
    public sealed class ZnacznikPracy
    {
        /// <summary>
        /// Wspolny pusty slownik dla znacznikow bez pokazanych powiadomien - nikt go nie zmienia.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, DateTime> EmptyDictionary =
            new Dictionary<string, DateTime>(0);

        public ZnacznikPracy(
            DateTime otwarte,
            DateTime ostatnieBicie,
            DateTime? zamkniete,
            DateTime zapisanoNaSerwerze,
            int? idKlienta = null,
            string? kluczLicencji = null,
            string? zalegleZgloszenie = null,
            DateTime? blokadaOd = null,
            string? blokadaOpis = null,
            IReadOnlyDictionary<string, DateTime>? pokazanePowiadomienia = null,
            DateTime? zegarStanowiskaPrzyZapisie = null)
        {
            Otwarte = otwarte;
            OstatnieBicie = ostatnieBicie;
            Zamkniete = zamkniete;
            ZapisanoNaSerwerze = zapisanoNaSerwerze;
            IdKlienta = idKlienta;
            KluczLicencji = kluczLicencji;
            ZalegleZgloszenie = zalegleZgloszenie;
            BlokadaOd = blokadaOd;
            BlokadaOpis = blokadaOpis;
            // A null dictionary becomes the shared empty one, so PokazanePowiadomienia is never
            // null.
            PokazanePowiadomienia = pokazanePowiadomienia ?? EmptyDictionary;
            ZegarStanowiskaPrzyZapisie = zegarStanowiskaPrzyZapisie;
        }

        /// <summary>Kiedy miejsce pracy bylo otwarte (UTC).</summary>
        public DateTime Otwarte { get; }

        /// <summary>Ostatni sygnal zycia programu (UTC).</summary>
        public DateTime OstatnieBicie { get; }

        /// <summary>Kiedy miejsce pracy ostatnio zamknieto, jesli w ogole.</summary>
        public DateTime? Zamkniete { get; }

        /// <summary>Czas serwera bazy w chwili zapisu tego znacznika (UTC).</summary>
        public DateTime ZapisanoNaSerwerze { get; }

        /// <summary>Numer klienta, dla ktorego zapisano znacznik (NULL bez konta).</summary>
        public int? IdKlienta { get; }

        /// <summary>Klucz licencji, dla ktorej zapisano znacznik.</summary>
        public string? KluczLicencji { get; }

        /// <summary>Zalegle zgloszenie czekajace na wyslanie.</summary>
        public string? ZalegleZgloszenie { get; }

        /// <summary>Od kiedy miejsce pracy jest zablokowane (UTC).</summary>
        public DateTime? BlokadaOd { get; }

        /// <summary>Opis blokady.</summary>
        public string? BlokadaOpis { get; }

        /// <summary>True gdy miejsce pracy jest zablokowane.</summary>
        public bool Zablokowane => BlokadaOd.HasValue;

        /// <summary>
        /// Powiadomienia juz wyswietlone (klucz pamieci powiadomienia i UTC pokazania), zeby
        /// to samo nie wyskakiwalo za kazdym uruchomieniem.
        /// </summary>
        public IReadOnlyDictionary<string, DateTime> PokazanePowiadomienia { get; }

        /// <summary>Czas zegara stanowiska w chwili zapisu znacznika.</summary>
        public DateTime? ZegarStanowiskaPrzyZapisie { get; }

        /// <summary>
        /// A null or empty key always returns false instead of reaching ContainsKey, which would
        /// throw on null.
        /// </summary>
        public bool JuzPokazano(string kluczPamieci) =>
            !string.IsNullOrEmpty(kluczPamieci) && PokazanePowiadomienia.ContainsKey(kluczPamieci);

        /// <summary>
        /// Ostatnia chwila pracy: zamkniecie, jesli jest pozniejsze od ostatniego bicia,
        /// inaczej ostatnie bicie.
        /// </summary>
        public DateTime OstatniaPraca =>
            Zamkniete.HasValue && Zamkniete.Value > OstatnieBicie
                ? Zamkniete.Value
                : OstatnieBicie;
    }
}
