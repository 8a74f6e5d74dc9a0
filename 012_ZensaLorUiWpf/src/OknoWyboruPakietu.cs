using System.Windows;
using System.Windows.Controls;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Wpf.Kontrolki;
using ZensaLor.Ui.Wpf.Motyw;

namespace ZensaLor.Ui.Wpf;

/// <summary>Wybór jednego z kilku pakietów oferty doładowania; bez wyboru <see cref="Wybrany"/> zostaje null.</summary>
public sealed class OknoWyboruPakietu : Window
{
    public OknoWyboruPakietu(TopupOffer oferta, Window? wlasciciel, WariantMotywu? wariant)
    {
        if (oferta is null) throw new ArgumentNullException(nameof(oferta));
        Okienko.Przygotuj(this, "Wybór pakietu", wlasciciel, wariant, 460);

        var stos = new StackPanel { Margin = new Thickness(24) };
        stos.Children.Add(Budulec.Tekst("Wybierz pakiet", "Pridefen.Styl.Naglowek2"));
        if (!string.IsNullOrWhiteSpace(oferta.FeatureName))
            stos.Children.Add(Budulec.Tekst(oferta.FeatureName, "Pridefen.Styl.TekstDrugi", margines: new Thickness(0, 4, 0, 8)));

        var dalej = Budulec.Przycisk("Dalej", "Pridefen.Styl.PrzyciskGlowny", () => { DialogResult = true; }, czynny: false);
        foreach (var pakiet in oferta.Offers ?? new List<TopupOfferItem>())
        {
            if (pakiet is null) continue;
            var wybor = new RadioButton
            {
                GroupName = "Pakiet",
                Margin = new Thickness(0, 8, 0, 0),
                Content = OpisPlatnosci.ZaPakiet(pakiet.Name, pakiet.AmountGrosze, pakiet.Currency, pakiet.ValidMonths),
            };
            wybor.Checked += (_, _) => { Wybrany = pakiet; dalej.IsEnabled = true; };
            stos.Children.Add(wybor);
        }

        var anuluj = Budulec.Przycisk("Anuluj", "Pridefen.Styl.PrzyciskOdnosnik", () => { Wybrany = null; DialogResult = false; });
        var przyciski = Budulec.Rzad(dalej, anuluj);
        przyciski.Margin = new Thickness(0, 20, 0, 0);
        stos.Children.Add(przyciski);
        Content = stos;
        Closing += (_, _) => { if (DialogResult != true) Wybrany = null; };
    }

    public TopupOfferItem? Wybrany { get; private set; }
}
