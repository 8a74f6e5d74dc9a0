/*
 * Builds the account registration form. It has text fields bound by property name to
 * StanRejestracji, two password fields fed through callbacks, checkboxes for options and consents,
 * and link buttons that pass addresses to IOtwieraczAdresu. Each field that can hold an error is
 * stored in _pola under the state's property name, uses BladPola as its hint and calls OpuscPole
 * when it loses focus. When the state raises TrzebaWskazacPole with a name, the matching control
 * gets keyboard focus. Odswiez adds the summary of missing data on top of the base refresh.
 */
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Zakładanie konta: dane logowania, osoby i firmy, zgody z odnośnikami do regulaminów.
/// Podpowiedzi pokazują się przy polu po jego opuszczeniu albo przy wszystkich po nieudanej próbie.
/// </summary>
public sealed class EkranRejestracji : EkranFormularza
{
    private readonly StanRejestracji _stan;
    /// <summary>
    /// Keys are the nameof strings of StanRejestracji properties. These are the same strings passed
    /// to BladPola and OpuscPole and expected back from TrzebaWskazacPole.
    /// </summary>
    private readonly Dictionary<string, Control> _pola = new();
    private readonly TextBlock _braki;

    public EkranRejestracji(StanRejestracji stan, IOtwieraczAdresu otwieracz) : base(stan, "Zakładam konto…")
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));
        if (otwieracz is null) throw new ArgumentNullException(nameof(otwieracz));

        Kolumna.Children.Add(Budulec.Tekst("Nowe konto Pridefen", "Pridefen.Styl.Naglowek2"));
        Kolumna.Children.Add(Budulec.Tekst("Konto łączy licencje firmy. Dane firmy trafią na fakturę.", "Pridefen.Styl.TekstDrugi",
            margines: new Thickness(0, 4, 0, 8)));

        Tekst("Adres e-mail", nameof(StanRejestracji.Email));
        // PasswordBox cannot be bound, so the value reaches the state through a setter lambda. The
        // hint and leave callbacks work the same way as for the text fields.
        _pola[nameof(StanRejestracji.Haslo)] = Haslo("Hasło (co najmniej 12 znaków)", h => _stan.Haslo = h,
            () => _stan.BladPola(nameof(StanRejestracji.Haslo)), () => _stan.OpuscPole(nameof(StanRejestracji.Haslo)));
        _pola[nameof(StanRejestracji.PowtorzHaslo)] = Haslo("Powtórz hasło", h => _stan.PowtorzHaslo = h,
            () => _stan.BladPola(nameof(StanRejestracji.PowtorzHaslo)), () => _stan.OpuscPole(nameof(StanRejestracji.PowtorzHaslo)));
        Tekst("Imię", nameof(StanRejestracji.Imie));
        Tekst("Nazwisko", nameof(StanRejestracji.Nazwisko));
        Tekst("Telefon", nameof(StanRejestracji.Telefon));
        Tekst("Firma", nameof(StanRejestracji.Firma));
        Tekst("NIP", nameof(StanRejestracji.Nip));
        Tekst("Ulica i numer", nameof(StanRejestracji.Adres));
        Tekst("Kod pocztowy", nameof(StanRejestracji.KodPocztowy));
        Tekst("Miasto", nameof(StanRejestracji.Miasto));
        // This checkbox, and the marketing and telemetry ones below, have no hint and are not
        // stored in _pola, so TrzebaWskazacPole cannot move focus to them.
        Wybor("Jestem biurem rachunkowym", nameof(StanRejestracji.BiuroRachunkowe));

        _pola[nameof(StanRejestracji.ZgodaRegulamin)] = Wybor("Akceptuję regulamin", nameof(StanRejestracji.ZgodaRegulamin),
            () => _stan.BladPola(nameof(StanRejestracji.ZgodaRegulamin)));
        // The link button sits directly under the consent it explains, and its hint is added
        // before it by Wybor.
        Kolumna.Children.Add(Odnosnik("Przeczytaj regulamin", StanRejestracji.AdresRegulaminu, otwieracz));
        _pola[nameof(StanRejestracji.ZgodaPrywatnosc)] = Wybor("Akceptuję politykę prywatności", nameof(StanRejestracji.ZgodaPrywatnosc),
            () => _stan.BladPola(nameof(StanRejestracji.ZgodaPrywatnosc)));
        Kolumna.Children.Add(Odnosnik("Przeczytaj politykę prywatności", StanRejestracji.AdresPrywatnosci, otwieracz));
        Wybor("Chcę dostawać wiadomości handlowe (opcjonalnie)", nameof(StanRejestracji.ZgodaMarketing));
        Kolumna.Children.Add(Odnosnik("Co to znaczy", StanRejestracji.AdresMarketingu, otwieracz));
        Wybor("Zgadzam się na telemetrię (opcjonalnie)", nameof(StanRejestracji.ZgodaTelemetria));
        Kolumna.Children.Add(Odnosnik("Co wysyłamy", StanRejestracji.AdresTelemetrii, otwieracz));

        _braki = Budulec.Tekst(string.Empty, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 12, 0, 0));
        Kolumna.Children.Add(_braki);
        DodajPrzyciski(Przycisk("Załóż konto", _stan.Zaloz));

        // A name that is not in _pola is ignored and focus stays where it was.
        _stan.TrzebaWskazacPole += (_, pole) =>
        {
            if (_pola.TryGetValue(pole, out var kontrolka)) kontrolka.Focus();
        };
    }

    protected override bool Trwa => _stan.Trwa;

    protected override (string? Tresc, bool Udalo) Komunikat => (_stan.Komunikat, _stan.Udalo);

    protected override void Odswiez()
    {
        base.Odswiez();
        // A null summary shows as empty text, and the block stays in the layout either way.
        _braki.Text = _stan.PodsumowanieBrakow ?? string.Empty;
    }

    private void Tekst(string etykieta, string pole) =>
        _pola[pole] = Tekstowe(etykieta, pole, () => _stan.BladPola(pole), () => _stan.OpuscPole(pole));

    private static Button Odnosnik(string napis, string adres, IOtwieraczAdresu otwieracz)
    {
        var przycisk = Budulec.Przycisk(napis, "Pridefen.Styl.PrzyciskOdnosnik", () => otwieracz.Otworz(adres));
        // The left margin indents each link under the checkbox it belongs to.
        przycisk.Margin = new Thickness(22, 0, 0, 0);
        return przycisk;
    }
}
