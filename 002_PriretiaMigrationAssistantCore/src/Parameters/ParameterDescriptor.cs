/*
 * Turns one task-parameter property and its ParamAttribute into a descriptor that a form can draw
 * without knowing the task. The constructor copies the attribute settings, picks the field kind
 * from the property type and splits the visibility rule into a list. After that, the instance
 * reads, writes and formats values through the captured PropertyInfo. CzyWidoczny checks the
 * dependency on another property at call time. Ustaw converts operator input to the property type,
 * and CofnijBezSfery puts sphere-only parameters back to their default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Priretia.MigrationAssistant.Core.Parameters
{
    /// <summary>
    /// Jeden parametr zadania, już odczytany z atrybutu: etykieta, rodzaj pola, zakres, wartość i słownik. Tyle trzeba, żeby aplikacja mogła narysować formularz bez znajomości tego konkretnego zadania.
    /// </summary>
    public sealed class ParameterDescriptor
    {
        /// <summary>
        /// All reads and writes go through this property, so the descriptor must be used with
        /// parameter objects of the type that declares it.
        /// </summary>
        private readonly PropertyInfo _wlasciwosc;

        internal ParameterDescriptor(PropertyInfo wlasciwosc, ParamAttribute atrybut)
        {
            _wlasciwosc = wlasciwosc;
            Nazwa = wlasciwosc.Name;
            // A null label in the attribute falls back to the property name.
            Etykieta = atrybut.Etykieta ?? wlasciwosc.Name;
            Podpowiedz = atrybut.Podpowiedz;
            Slownik = atrybut.Slownik;
            Wielokrotny = atrybut.Wielokrotny;
            Kolejnosc = atrybut.Kolejnosc;
            // A property without a setter is forced read-only, so Ustaw throws a clear
            // InvalidOperationException instead of failing inside reflection.
            TylkoDoOdczytu = atrybut.TylkoDoOdczytu || !wlasciwosc.CanWrite;
            WymagaSfery = atrybut.WymagaSfery;
            // NaN in the attribute means "no bound" and becomes null here, so an attribute left at
            // its default gives Min == null.
            Min = atrybut.MaMin ? atrybut.Min : (double?)null;
            Max = atrybut.MaMax ? atrybut.Max : (double?)null;

            TypWlasciwosci = wlasciwosc.PropertyType;
            Rodzaj = Rozpoznaj(wlasciwosc.PropertyType, atrybut);
            WartosciWyliczenia = Wyliczenie(wlasciwosc.PropertyType);
            // A whitespace-only WidocznyGdy counts as absent, so the parameter is always visible.
            ZaleznyOd = string.IsNullOrWhiteSpace(atrybut.WidocznyGdy) ? null : atrybut.WidocznyGdy.Trim();
            // Values are trimmed and empty segments dropped, e.g. " A | B ||" gives ["A", "B"].
            WartosciWidocznosci = string.IsNullOrWhiteSpace(atrybut.WidocznyGdyWartosc)
                ? new string[0]
                : atrybut.WidocznyGdyWartosc.Split('|').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        /// <summary>Nazwa właściwości — na niej oparty jest zapis i odczyt wartości parametru.</summary>
        public string Nazwa { get; }

        public string Etykieta { get; }
        public string Podpowiedz { get; }
        public string Slownik { get; }
        public bool Wielokrotny { get; }
        public int Kolejnosc { get; }
        public bool TylkoDoOdczytu { get; }

        /// <summary>
        /// Parametr ma sens tylko przy realnej sferze (<see cref="ParamAttribute.WymagaSfery"/>) — gdy aplikacja nie ma otwartej
        /// sesji (tryb SQL-only), pole trzeba zablokować i zaznaczyć jako wymagające sfery.
        /// </summary>
        public bool WymagaSfery { get; }
        public double? Min { get; }
        public double? Max { get; }
        public Type TypWlasciwosci { get; }
        public ParamKind Rodzaj { get; }
        public IReadOnlyList<SlownikPozycja> WartosciWyliczenia { get; }

        /// <summary>Nazwa parametru, od którego zależy ten. null = widoczny zawsze.</summary>
        public string ZaleznyOd { get; }

        /// <summary>Wartości, przy których ten parametr jest widoczny. Puste = widoczny gdy właściciel jest prawdziwy.</summary>
        public IReadOnlyList<string> WartosciWidocznosci { get; }

        public bool Warunkowy => ZaleznyOd != null;

        /// <summary>Czy parametr ma być widoczny przy bieżących wartościach parametrów.</summary>
        public bool CzyWidoczny(ITaskParameters parametry)
        {
            // A parameter with no dependency, or with no parameters object to inspect, is shown.
            if (!Warunkowy || parametry == null) return true;

            // The owner is looked up by name on the runtime type of the parameters, so a property
            // declared only on a derived parameters class is still found.
            var wlasciciel = parametry.GetType().GetProperty(ZaleznyOd);
            if (wlasciciel == null) return true; // literówka w atrybucie nie może zabijać okna

            var wartosc = wlasciciel.GetValue(parametry, null);

            // With no listed values, a bool owner shows this field when true. Any other owner
            // shows it when it is non-null and differs from its type default. An int owner at 0
            // hides it and at 5 shows it. A string owner at "" shows it, because the default of a
            // reference type is null.
            if (WartosciWidocznosci.Count == 0)
                return wartosc is bool b ? b : (wartosc != null && !wartosc.Equals(Domyslna(wlasciciel.PropertyType)));

            // The owner's value is compared as invariant-culture text, ignoring case, so a bool
            // true ("True") matches "true". A null owner becomes an empty string, which never
            // matches because empty entries were removed.
            var tekst = Convert.ToString(wartosc, CultureInfo.InvariantCulture);
            return WartosciWidocznosci.Any(w => string.Equals(w, tekst, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The default is a zeroed instance for value types and null for reference types. For
        /// Nullable&lt;T&gt;, Activator.CreateInstance returns null.
        /// </summary>
        private static object Domyslna(Type typ) => typ.IsValueType ? Activator.CreateInstance(typ) : null;

        public object Pobierz(ITaskParameters parametry) => _wlasciwosc.GetValue(parametry, null);

        /// <param name="kultura">Kultura tekstu liczby (wpisanego przez operatora); domyślnie niezmienna, jak w profilu.</param>
        public void Ustaw(ITaskParameters parametry, object wartosc, IFormatProvider kultura = null)
        {
            // The read-only check runs before any conversion, so invalid input to a read-only
            // field still reports read-only.
            if (TylkoDoOdczytu) throw new InvalidOperationException($"Parametr {Nazwa} jest tylko do odczytu.");
            // Without an explicit culture, text is parsed invariantly, so "1.5" means the same on
            // every machine.
            _wlasciwosc.SetValue(parametry, Skonwertuj(wartosc, kultura ?? CultureInfo.InvariantCulture), null);
        }

        /// <summary>
        /// Przywraca wartość domyślną parametru wymagającego sfery i mówi, czy coś w parametrach zmienił.
        /// </summary>
        public bool CofnijBezSfery(ITaskParameters parametry)
        {
            // A false result means nothing was changed. This covers parameters not marked as
            // sphere-only, read-only parameters and a null parameters object.
            if (!WymagaSfery || TylkoDoOdczytu || parametry == null) return false;

            var domyslna = Domyslna(TypWlasciwosci);
            // When the value already equals the default, nothing is written and false is returned,
            // so the caller can tell whether the parameters changed.
            if (object.Equals(Pobierz(parametry), domyslna)) return false;

            _wlasciwosc.SetValue(parametry, domyslna, null);
            return true;
        }

        /// <summary>
        /// Returns display text: "tak"/"nie" for bool, yyyy-MM-dd for dates, comma-joined items for
        /// collections, invariant formatting otherwise, and "" for null.
        /// </summary>
        public string Tekst(ITaskParameters parametry)
        {
            var wartosc = Pobierz(parametry);
            if (wartosc == null) return string.Empty;
            // The string test must come before the IEnumerable test, or a string would be joined
            // character by character.
            if (wartosc is string s) return s;
            if (wartosc is bool b) return b ? "tak" : "nie";
            if (wartosc is DateTime d) return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (wartosc is IEnumerable e) return string.Join(", ", e.Cast<object>().Select(o =>
                Convert.ToString(o, CultureInfo.InvariantCulture)));
            return Convert.ToString(wartosc, CultureInfo.InvariantCulture);
        }

        private object Skonwertuj(object wartosc, IFormatProvider kultura)
        {
            if (wartosc == null) return null;
            // Nullable targets are unwrapped, so "5" for an int? property is converted as int.
            var cel = Nullable.GetUnderlyingType(TypWlasciwosci) ?? TypWlasciwosci;
            if (cel.IsInstanceOfType(wartosc)) return wartosc;

            // Enum text is parsed by name, ignoring case, e.g. "wartosc" matches Wartosc. Numeric
            // values go through Enum.ToObject.
            if (cel.IsEnum)
                return wartosc is string s ? Enum.Parse(cel, s, true) : Enum.ToObject(cel, wartosc);
            if (cel.IsArray)
            {
                var element = cel.GetElementType();
                // A value that is not enumerable is wrapped as a one-element array.
                var elementy = (wartosc as IEnumerable ?? new[] { wartosc }).Cast<object>().ToArray();
                var tablica = Array.CreateInstance(element, elementy.Length);
                // Array elements are always converted with the invariant culture, whatever culture
                // the caller passed.
                for (int i = 0; i < elementy.Length; i++)
                    tablica.SetValue(element.IsEnum
                        ? (elementy[i] is string n ? Enum.Parse(element, n, true) : Enum.ToObject(element, elementy[i]))
                        : Convert.ChangeType(elementy[i], element, CultureInfo.InvariantCulture), i);
                return tablica;
            }
            // Scalars use the caller's culture, e.g. "1,5" becomes 1.5 as a double under a Polish
            // culture.
            return Convert.ChangeType(wartosc, cel, kultura);
        }

        /// <summary>
        /// A dictionary name in the attribute wins over the type. The type checks then run in
        /// order: bool before enum, and decimal as Kwota separate from the other numbers.
        /// Non-string collections become multi-select. Anything else, such as float, falls to
        /// Tekst.
        /// </summary>
        private static ParamKind Rozpoznaj(Type typ, ParamAttribute atrybut)
        {
            if (!string.IsNullOrEmpty(atrybut.Slownik))
                return atrybut.Wielokrotny ? ParamKind.SlownikWielokrotny : ParamKind.Slownik;

            var bazowy = Nullable.GetUnderlyingType(typ) ?? typ;
            if (bazowy == typeof(bool)) return ParamKind.Przelacznik;
            if (bazowy.IsEnum) return ParamKind.Wybor;
            if (bazowy == typeof(DateTime)) return ParamKind.Data;
            if (bazowy == typeof(decimal)) return ParamKind.Kwota;
            if (bazowy == typeof(int) || bazowy == typeof(long) || bazowy == typeof(double) || bazowy == typeof(short))
                return ParamKind.Liczba;
            if (bazowy.IsArray || (bazowy != typeof(string) && typeof(IEnumerable).IsAssignableFrom(bazowy)))
                return ParamKind.SlownikWielokrotny;
            return ParamKind.Tekst;
        }

        private static IReadOnlyList<SlownikPozycja> Wyliczenie(Type typ)
        {
            var bazowy = Nullable.GetUnderlyingType(typ) ?? typ;
            // Non-enum types get an empty option list.
            if (!bazowy.IsEnum) return new SlownikPozycja[0];
            return Enum.GetNames(bazowy)
                .Select(n => new SlownikPozycja(n, EtykietaPozycji(bazowy, n)))
                .ToArray();
        }

        private static string EtykietaPozycji(Type wyliczenie, string nazwa)
        {
            // A DescriptionAttribute on the enum member supplies the label. Without a non-blank
            // one, the label is derived from the member name.
            var opis = wyliczenie.GetField(nazwa, BindingFlags.Public | BindingFlags.Static)
                                 ?.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
            if (!string.IsNullOrWhiteSpace(opis?.Description)) return opis.Description;
            return Etykietuj(nazwa);
        }

        /// <summary>"PouczonoOZawartosciPliku" → "Pouczono o zawartosci pliku".</summary>
        private static string Etykietuj(string nazwaWyliczenia)
        {
            var znaki = new System.Collections.Generic.List<char>(nazwaWyliczenia.Length + 4);
            for (int i = 0; i < nazwaWyliczenia.Length; i++)
            {
                char c = nazwaWyliczenia[i];
                // Each capital letter after the first becomes a space plus its lowercase form,
                // e.g. "KodVAT" gives "Kod v a t".
                if (i > 0 && char.IsUpper(c))
                {
                    znaki.Add(' ');
                    znaki.Add(char.ToLower(c, CultureInfo.CurrentCulture));
                }
                else znaki.Add(c);
            }
            return new string(znaki.ToArray());
        }
    }
}
