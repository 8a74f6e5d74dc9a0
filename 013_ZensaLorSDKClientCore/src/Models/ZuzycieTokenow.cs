/*
 * Builds an AI token usage report from per-model entries, each checked by PozycjaZuzyciaTokenow to
 * lie within 0..MaksSkladnika. The constructor merges entries for the same model through Dolacz as
 * it reads them, then requires between one and MaksPozycji merged rows. Dodaj concatenates two
 * reports and reruns that constructor, so merging and limits apply again. The totals are summed
 * over the rows on each read.
 */
using System;
using System.Collections.Generic;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Zgłoszenie zużycia tokenów modeli AI, z podziałem na modele.
    /// Pozycje tego samego modelu są sumowane.
    /// </summary>
    public sealed class ZuzycieTokenow
    {
        /// <summary>
        /// Najwięcej pozycji w jednym zgłoszeniu.
        /// </summary>
        public const int MaksPozycji = 32;

        /// <summary>
        /// Największa wartość jednego składnika pozycji.
        /// </summary>
        public const long MaksSkladnika = 1_000_000_000L;

        private readonly List<PozycjaZuzyciaTokenow> _pozycje;

        /// <summary>
        /// Convenience form for a single model: it creates one entry, so it can never exceed the
        /// row limit.
        /// </summary>
        public ZuzycieTokenow(
            long wejscie,
            long wyjscie,
            long odczytCache = 0,
            long zapisCache = 0,
            string? model = null)
            : this(new[]
            {
                new PozycjaZuzyciaTokenow(wejscie, wyjscie, odczytCache, zapisCache, model)
            })
        {
        }

        public ZuzycieTokenow(IEnumerable<PozycjaZuzyciaTokenow> pozycje)
        {
            if (pozycje is null) throw new ArgumentNullException(nameof(pozycje));

            _pozycje = new List<PozycjaZuzyciaTokenow>();
            foreach (var pozycja in pozycje)
            {
                // A null entry throws instead of being skipped, so one bad element rejects the
                // whole report.
                if (pozycja is null)
                    throw new ArgumentException(
                        "Lista pozycji tokenów zawiera pustą pozycję.", nameof(pozycje));

                Dolacz(_pozycje, pozycja);
            }

            // The limits are checked after merging. For example, 40 small entries naming only two
            // models collapse to two rows and pass.
            if (_pozycje.Count == 0)
                throw new ArgumentException(
                    "Zgłoszenie tokenów wymaga co najmniej jednej pozycji.", nameof(pozycje));

            if (_pozycje.Count > MaksPozycji)
                throw new ArgumentException(
                    "Zgłoszenie tokenów ma " + _pozycje.Count + " pozycji, serwer przyjmuje najwyżej "
                    + MaksPozycji + ". Zgłoś je w kilku częściach.", nameof(pozycje));
        }

        public IReadOnlyList<PozycjaZuzyciaTokenow> Pozycje => _pozycje;

        public long Wejscie => Suma(p => p.Wejscie);

        public long Wyjscie => Suma(p => p.Wyjscie);

        public long OdczytCache => Suma(p => p.OdczytCache);

        public long ZapisCache => Suma(p => p.ZapisCache);

        /// <summary>
        /// Czy wszystkie pozycje są zerowe.
        /// </summary>
        public bool JestPuste
        {
            get
            {
                foreach (var p in _pozycje)
                    if (!p.JestPusta) return false;
                return true;
            }
        }

        /// <summary>
        /// Łączy dwa zgłoszenia w jedno.
        /// </summary>
        public ZuzycieTokenow Dodaj(ZuzycieTokenow inne)
        {
            // Can throw ArgumentException when the combined reports have more than MaksPozycji
            // rows after merging. Neither input report is changed, since a new one is built.
            if (inne is null) throw new ArgumentNullException(nameof(inne));
            var lacznie = new List<PozycjaZuzyciaTokenow>(_pozycje);
            lacznie.AddRange(inne._pozycje);
            return new ZuzycieTokenow(lacznie);
        }

        public override string ToString() => string.Join("; ", _pozycje);

        private static void Dolacz(List<PozycjaZuzyciaTokenow> lista, PozycjaZuzyciaTokenow pozycja)
        {
            // Models match by ordinal comparison, so entries with no model (both null) merge with
            // each other, while names that differ only in case stay apart.
            for (var i = 0; i < lista.Count; i++)
            {
                var stara = lista[i];
                if (!string.Equals(stara.Model, pozycja.Model, StringComparison.Ordinal)) continue;
                // Gdy suma przekroczyłaby limit składnika, pozycja zostaje osobnym wierszem.
                if (stara.Wejscie + pozycja.Wejscie > MaksSkladnika
                    || stara.Wyjscie + pozycja.Wyjscie > MaksSkladnika
                    || stara.OdczytCache + pozycja.OdczytCache > MaksSkladnika
                    || stara.ZapisCache + pozycja.ZapisCache > MaksSkladnika) continue;

                // The merged row replaces the old one in place, keeping its position and model
                // name.
                lista[i] = new PozycjaZuzyciaTokenow(
                    stara.Wejscie + pozycja.Wejscie,
                    stara.Wyjscie + pozycja.Wyjscie,
                    stara.OdczytCache + pozycja.OdczytCache,
                    stara.ZapisCache + pozycja.ZapisCache,
                    stara.Model);
                return;
            }

            // Reached when no row of the same model has room. For example, a row holding
            // 900,000,000 input plus an entry with 200,000,000 would reach 1,100,000,000, which is
            // above MaksSkladnika, so the entry becomes its own row and counts toward MaksPozycji.
            lista.Add(pozycja);
        }

        private long Suma(Func<PozycjaZuzyciaTokenow, long> skladnik)
        {
            // Each component is at most MaksSkladnika per row and there are at most MaksPozycji
            // rows, so the long sum stays far below overflow.
            long suma = 0;
            foreach (var p in _pozycje) suma += skladnik(p);
            return suma;
        }
    }

    /// <summary>
    /// Jedna pozycja zgłoszenia - zużycie jednego modelu.
    /// </summary>
    public sealed class PozycjaZuzyciaTokenow
    {
        public PozycjaZuzyciaTokenow(
            long wejscie,
            long wyjscie,
            long odczytCache = 0,
            long zapisCache = 0,
            string? model = null)
        {
            Wejscie = Sprawdz(wejscie, nameof(wejscie));
            Wyjscie = Sprawdz(wyjscie, nameof(wyjscie));
            OdczytCache = Sprawdz(odczytCache, nameof(odczytCache));
            ZapisCache = Sprawdz(zapisCache, nameof(zapisCache));
            // Blank or whitespace model names become null and all others are trimmed, so " x " and
            // "x" merge into one row.
            Model = string.IsNullOrWhiteSpace(model) ? null : model.Trim();
        }

        /// <summary>
        /// Nazwa modelu. Null, gdy zgłoszenie jest bez modelu.
        /// </summary>
        public string? Model { get; }

        public long Wejscie { get; }

        public long Wyjscie { get; }

        public long OdczytCache { get; }

        public long ZapisCache { get; }

        public bool JestPusta
            => Wejscie == 0 && Wyjscie == 0 && OdczytCache == 0 && ZapisCache == 0;

        public override string ToString()
            => (Model ?? "?") + ": we " + Wejscie + ", wy " + Wyjscie
               + ", cache odczyt " + OdczytCache + ", cache zapis " + ZapisCache;

        private static long Sprawdz(long wartosc, string nazwa)
        {
            // Both bounds are inclusive: 0 and exactly MaksSkladnika pass, while -1 or
            // MaksSkladnika plus one throw ArgumentOutOfRangeException naming the parameter.
            if (wartosc < 0 || wartosc > ZuzycieTokenow.MaksSkladnika)
                throw new ArgumentOutOfRangeException(nazwa, wartosc,
                    "Liczba tokenów musi być z przedziału 0.." + ZuzycieTokenow.MaksSkladnika + ".");
            return wartosc;
        }
    }
}
