/*
 * Connects one ParameterDescriptor to one ITaskParameters store for the form. Every read and write
 * goes through the descriptor's Pobierz, Ustaw and Tekst, and each accepted write raises change
 * notifications and then calls the optional callback. Single values arrive through Wartosc or
 * WartoscKlucz. Multi-select values live in Zaznaczone, and its change events write the whole
 * array back through ZapiszTablice. Dictionary items come from the descriptor at construction and
 * are replaced by UstawSlownik.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.App.ViewModels
{
    /// <summary>
    /// Most między deskryptorem parametru (Core) a formularzem — wartość wiąże stosownie
    /// do typu (prosta / słownik / wielokrotny wybór), a tekst i ukrywanie brane są z deskryptora.
    /// </summary>
    public sealed class ParametrViewModel : ObservableObject
    {
        private readonly ParameterDescriptor _opis;
        private readonly ITaskParameters _parametry;
        private readonly Action? _pozmianie;
        private readonly bool _brakSfery;

        public ParametrViewModel(ParameterDescriptor opis, ITaskParameters parametry,
                                 Action? pozmianie, bool brakSfery = false)
        {
            _opis = opis ?? throw new ArgumentNullException(nameof(opis));
            _parametry = parametry ?? throw new ArgumentNullException(nameof(parametry));
            _pozmianie = pozmianie;
            _brakSfery = brakSfery;

            // The change handler is attached only after both collections are filled, so the
            // initial contents are not written back to the parameters.
            Pozycje = new ObservableCollection<SlownikPozycja>(opis.WartosciWyliczenia);
            Zaznaczone = new ObservableCollection<string>(WartosciTablicy());
            Zaznaczone.CollectionChanged += NaZmianieZaznaczenia;
        }

        public string Nazwa => _opis.Nazwa;
        public string Etykieta => _opis.Etykieta;

        /// <summary>
        /// Opis pola z deskryptora, a przy braku ważnej Sfery w tym podmiocie — informacja
        /// o niedostępności opcji.
        /// </summary>
        public string Podpowiedz
            => ZablokowanyBrakiemSfery
                ? "niedostępne - w tym podmiocie brak aktywnej licencji Sfery dla Subiekta GT"
                : _opis.Podpowiedz;

        public bool MaPodpowiedz => !string.IsNullOrWhiteSpace(Podpowiedz);
        public ParamKind Rodzaj => _opis.Rodzaj;

        /// <summary>Pole tylko do odczytu według deskryptora albo zablokowane brakiem Sfery.</summary>
        public bool TylkoDoOdczytu => _opis.TylkoDoOdczytu || ZablokowanyBrakiemSfery;

        /// <summary>Opcja wymaga ważnej Sfery, której w bieżącym podmiocie brak.</summary>
        public bool ZablokowanyBrakiemSfery => _brakSfery && _opis.WymagaSfery;

        /// <summary>Pole można edytować, o ile nie blokuje go brak Sfery.</summary>
        public bool Edytowalny => !ZablokowanyBrakiemSfery;
        /// <summary>
        /// A missing bound becomes the full double range, so the control is effectively unbounded
        /// on that side.
        /// </summary>
        public double Min => _opis.Min ?? double.MinValue;
        public double Max => _opis.Max ?? double.MaxValue;
        public string? NazwaSlownika => _opis.Slownik;

        /// <summary>
        /// The descriptor evaluates visibility against the current parameter values. Only
        /// OdswiezWidocznosc raises its notification, so the owner must call it after other
        /// parameters change.
        /// </summary>
        public bool Widoczny => _opis.CzyWidoczny(_parametry);

        public void OdswiezWidocznosc() => Powiadom(nameof(Widoczny));
        public ObservableCollection<SlownikPozycja> Pozycje { get; }
        public ObservableCollection<string> Zaznaczone { get; }

        /// <summary>
        /// A parameter counts as multi-select if either its kind is SlownikWielokrotny or the
        /// descriptor's Wielokrotny flag is set.
        /// </summary>
        public bool Wielokrotny => _opis.Rodzaj == ParamKind.SlownikWielokrotny || _opis.Wielokrotny;

        public object? Wartosc
        {
            get => _opis.Pobierz(_parametry);
            set
            {
                // Writes to a read-only descriptor are dropped silently, with no notification and
                // no callback.
                if (_opis.TylkoDoOdczytu) return;
                // A dictionary item stores only its Klucz. Any other value is parsed by the
                // descriptor using the current UI culture.
                if (value is SlownikPozycja p)
                {
                    _opis.Ustaw(_parametry, p.Klucz);
                }
                else
                {
                    _opis.Ustaw(_parametry, value, System.Globalization.CultureInfo.CurrentCulture);
                }
                Powiadom(nameof(Wartosc));
                Powiadom(nameof(WartoscTekst));
                Powiadom(nameof(WartoscKlucz));
                _pozmianie?.Invoke();
            }
        }

        public string? WartoscTekst => _opis.Tekst(_parametry);

        /// <summary>Wartość jako klucz słownikowy (tekst w kulturze niezmiennej); pusta wartość daje null.</summary>
        public string? WartoscKlucz
        {
            get
            {
                // Invariant culture keeps keys independent of locale. For example, the value 1.5
                // gives "1.5" even where the decimal separator is a comma.
                var wartosc = _opis.Pobierz(_parametry);
                return wartosc is null
                    ? null
                    : Convert.ToString(wartosc, System.Globalization.CultureInfo.InvariantCulture);
            }
            // Goes through the Wartosc setter, so the same read-only check, notifications and
            // callback apply.
            set => Wartosc = value;
        }

        /// <summary>Zaznaczone klucze (parametry tablicowe) — odczyt i zastąpienie zbioru naraz.</summary>
        public IList ZaznaczoneKlucze
        {
            // Returns a fresh copy each time, so changes made to the returned list do not reach
            // Zaznaczone.
            get => Zaznaczone.Cast<object>().ToList();
            set
            {
                if (_opis.TylkoDoOdczytu) return;
                // Dictionary items become their Klucz, other objects become their string form, and
                // blank entries are dropped. A null value clears the selection.
                var nowe = (value ?? Array.Empty<object>()).Cast<object>()
                    .Select(o => o is SlownikPozycja p ? p.Klucz : Convert.ToString(o))
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToArray();
                // Order matters here. Assigning the current keys again in the same order writes
                // nothing and raises nothing.
                if (nowe.SequenceEqual(Zaznaczone)) return;

                // The handler is detached while the collection is rebuilt. Otherwise Clear and
                // every Add would each write the array back. ZapiszTablice then writes it once.
                Zaznaczone.CollectionChanged -= NaZmianieZaznaczenia;
                Zaznaczone.Clear();
                foreach (var klucz in nowe) Zaznaczone.Add(klucz);
                Zaznaczone.CollectionChanged += NaZmianieZaznaczenia;
                ZapiszTablice();
                Powiadom(nameof(ZaznaczoneKlucze));
            }
        }

        /// <summary>Podmienia pozycje słownika.</summary>
        public void UstawSlownik(IEnumerable<SlownikPozycja> pozycje)
        {
            Pozycje.Clear();
            foreach (var p in pozycje) Pozycje.Add(p);
            var aktywny = WartoscKlucz;
            // If the new dictionary is empty but a value is set, that value becomes its own item,
            // so the control can still show it.
            if (Pozycje.Count == 0 &&!string.IsNullOrWhiteSpace(aktywny)) Pozycje.Add(new SlownikPozycja(aktywny, aktywny));
            // Zaznaczone klucze spoza nowego słownika dochodzą jako pozycje, żeby zaznaczenie
            // pozostało widoczne.
            foreach (var klucz in Zaznaczone.ToArray())
            {
                // For example, with "A" selected and a new dictionary of only "B", an item ("A",
                // "A") is appended.
                if (Pozycje.All(p => p.Klucz != klucz)) Pozycje.Add(new SlownikPozycja(klucz, klucz));
            }
            Powiadom(nameof(Pozycje));
            Powiadom(nameof(WartoscKlucz));
        }

        private IEnumerable<string> WartosciTablicy()
        {
            if (!Wielokrotny) return Enumerable.Empty<string>();
            var wartosc = _opis.Pobierz(_parametry);
            // Anything that is not a sequence of strings yields an empty selection.
            return wartosc as IEnumerable<string> ?? Enumerable.Empty<string>();
        }

        private void NaZmianieZaznaczenia(object? nadawca, NotifyCollectionChangedEventArgs e) => ZapiszTablice();

        private void ZapiszTablice()
        {
            // Single-valued and read-only descriptors are skipped, so change events on their
            // Zaznaczone have no effect.
            if (!Wielokrotny || _opis.TylkoDoOdczytu) return;
            _opis.Ustaw(_parametry, Zaznaczone.ToArray());
            Powiadom(nameof(Wartosc));
            Powiadom(nameof(WartoscTekst));
            _pozmianie?.Invoke();
        }
    }
}
