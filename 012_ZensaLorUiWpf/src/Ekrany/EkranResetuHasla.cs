/*
 * Builds a two-step password reset form whose two panels share one column and switch according to
 * the state's Krok. The fields are first created in the column by the base helpers and then moved
 * into the panel for their step, after which each panel gets its own buttons. Odswiez shows the
 * address panel only when Krok is KrokResetu.Adres, and the code-and-password panel in every other
 * case.
 */
using System.Windows;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Odzyskiwanie hasła w dwóch krokach: adres, na który idzie kod, a potem kod z nowym hasłem.
/// </summary>
public sealed class EkranResetuHasla : EkranFormularza
{
    private readonly StanResetuHasla _stan;
    private readonly TextBlock _opisKroku;
    private readonly StackPanel _krokAdresu = new();
    private readonly StackPanel _krokHasla = new();

    public EkranResetuHasla(StanResetuHasla stan) : base(stan, "Chwileczkę…")
    {
        _stan = stan ?? throw new ArgumentNullException(nameof(stan));

        Kolumna.Children.Add(Budulec.Tekst("Nowe hasło", "Pridefen.Styl.Naglowek2"));
        _opisKroku = Budulec.Tekst(string.Empty, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 4, 0, 8));
        Kolumna.Children.Add(_opisKroku);

        var adres = Tekstowe("Adres e-mail", nameof(StanResetuHasla.Email), () => _stan.PodpowiedzAdresu);
        // Enter in the address field runs PoprosOKod, and Enter in the repeat field runs
        // UstawHaslo. Each runs only when its command allows it.
        EnterWykonuje(adres, _stan.PoprosOKod);
        Tekstowe("Kod z wiadomości", nameof(StanResetuHasla.Kod), () => _stan.PodpowiedzKodu);
        Haslo("Nowe hasło", h => _stan.NoweHaslo = h, () => _stan.PodpowiedzHasla);
        var powtorz = Haslo("Powtórz nowe hasło", h => _stan.PowtorzHaslo = h, () => _stan.PodpowiedzPowtorzenia);
        EnterWykonuje(powtorz, _stan.UstawHaslo);

        // Pola wstawione przez Tekstowe/Haslo są ostatnimi dziećmi kolumny: adres w pierwszym kroku, reszta w drugim.
        PrzeniesOstatnie(3, _krokHasla);
        // Order matters: the three second-step fields are taken first, which leaves the address
        // field as the last child to move.
        PrzeniesOstatnie(1, _krokAdresu);
        _krokAdresu.Children.Add(Budulec.Rzad(Przycisk("Wyślij kod", _stan.PoprosOKod)).Tuz(r => r.Margin = new Thickness(0, 16, 0, 0)));
        _krokHasla.Children.Add(Budulec.Rzad(Przycisk("Ustaw hasło", _stan.UstawHaslo),
                Przycisk("Inny adres", _stan.WrocDoAdresu, "Pridefen.Styl.PrzyciskOdnosnik"))
            .Tuz(r => r.Margin = new Thickness(0, 16, 0, 0)));
        Kolumna.Children.Add(_krokAdresu);
        Kolumna.Children.Add(_krokHasla);
        // Called with no buttons, so it only appends an empty row and the message slot below both
        // panels.
        DodajPrzyciski();
    }

    protected override bool Trwa => _stan.Trwa;

    protected override (string? Tresc, bool Udalo) Komunikat => (_stan.Komunikat, _stan.Udalo);

    protected override void Odswiez()
    {
        base.Odswiez();
        _opisKroku.Text = _stan.OpisKroku ?? string.Empty;
        bool adres = _stan.Krok == KrokResetu.Adres;
        _krokAdresu.Visibility = adres ? Visibility.Visible : Visibility.Collapsed;
        _krokHasla.Visibility = adres ? Visibility.Collapsed : Visibility.Visible;
    }

    private void PrzeniesOstatnie(int ile, Panel cel)
    {
        // Skip keeps the last ile children in their original order. The list is copied first
        // because the loop removes items from Children.
        var elementy = Kolumna.Children.Cast<UIElement>().Skip(Kolumna.Children.Count - ile).ToList();
        foreach (var element in elementy)
        {
            Kolumna.Children.Remove(element);
            cel.Children.Add(element);
        }
    }
}
