/*
 * Builds the form that activates this computer on a licence, on top of EkranFormularza. The
 * constructor lays out a heading, an intro line, the company NIP when the state has one, two empty
 * slots for notices and a large button bound to the state's Aktywuj command. Odswiez, which the
 * base runs on load and on every property change of the state, fills in the intro text and sets
 * each notice slot to either a styled note or null.
 */
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Aktywacja tego komputera na licencji: co się stanie, ostrzeżenie o zajętych stanowiskach,
/// brak NIP-u w bazie (wtedy aktywacji nie ma) i przycisk „Aktywuj ten komputer”.
/// </summary>
public sealed class EkranAktywacji : EkranFormularza
{
    private readonly StanAktywacjiUrzadzenia _stan;
    private readonly TextBlock _wstep;
    private readonly ContentControl _ostrzezenie = new();
    private readonly ContentControl _brakNipu = new();

    public EkranAktywacji(StanAktywacjiUrzadzenia stan) : base(stan, "Aktywuję komputer…")
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));

        Kolumna.Children.Add(Budulec.Tekst("Aktywacja komputera", "Pridefen.Styl.Naglowek2"));
        _wstep = Budulec.Tekst(string.Empty, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 4, 0, 8));
        Kolumna.Children.Add(_wstep);
        // This is checked only once, at construction, and Odswiez does not revisit this line.
        if (!string.IsNullOrWhiteSpace(_stan.Nip))
            Kolumna.Children.Add(Budulec.TekstZPogrubieniem("NIP firmy: ", _stan.Nip, "Pridefen.Styl.TekstDrugi"));
        Kolumna.Children.Add(_ostrzezenie.Tuz(o => o.Margin = new Thickness(0, 8, 0, 0)));
        Kolumna.Children.Add(_brakNipu.Tuz(o => o.Margin = new Thickness(0, 8, 0, 0)));
        DodajPrzyciski(Przycisk("Aktywuj ten komputer", _stan.Aktywuj, "Pridefen.Styl.PrzyciskDuzy"));
    }

    protected override bool Trwa => _stan.Trwa;

    protected override (string? Tresc, bool Udalo) Komunikat => (_stan.Komunikat, _stan.Udalo);

    protected override void Odswiez()
    {
        base.Odswiez();
        _wstep.Text = _stan.ZdanieWstepne;
        // A null warning sets Content to null, so the slot shows nothing. The alarm note for a
        // missing NIP on the next line follows the same pattern.
        _ostrzezenie.Content = _stan.OstrzezenieOStanowiskach is { } ostrzezenie ? Budulec.Uwaga(ostrzezenie, RodzajUwagi.Ostrzezenie) : null;
        _brakNipu.Content = _stan.ZdanieBrakuNipu is { } brak ? Budulec.Uwaga(brak, RodzajUwagi.Alarm) : null;
    }
}
