/*
 * Builds WPF elements in code for the views: text blocks, buttons, header panels, state banners,
 * notes, usage bars, input fields, option frames and two-column grids. Nearly every factory sets
 * its style or brushes with SetResourceReference, so elements follow the theme dictionary and pick
 * up a resource replaced under the same key. Small builders feed larger ones: Tekst underlies
 * labels, headers and notes, Rzad lays out a banner's action row, Tor feeds Licznik, and Nadmiar
 * takes the note built by Uwaga and rewrites its text. Several helpers set the Margin of elements
 * they receive, so a margin the caller set beforehand may be overwritten or added to.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Wpf.Kontrolki;

/// <summary>
/// Wspólny budulec widoków: tekst, pastylka, przycisk, rząd, stos, karta, panel, wstążka, uwaga,
/// przełącznik, tor limitu, pola i układy. Wygląd pochodzi ze stylów i zasobów motywu; tu nie ma reguł biznesowych.
/// </summary>
internal static class Budulec
{
    public static TextBlock Tekst(string tresc, string styl = "Pridefen.Styl.Tekst", bool pogrubiony = false,
                                  Thickness? margines = null)
    {
        // A null tresc becomes an empty string, which lets TekstZPogrubieniem pass null and then
        // fill Inlines itself; text wraps, is left-aligned and has a zero margin unless one is
        // given.
        var tekst = new TextBlock { Text = tresc ?? string.Empty, TextWrapping = TextWrapping.Wrap,
                                    HorizontalAlignment = HorizontalAlignment.Left, Margin = margines ?? new Thickness(0) };
        // The style is a dynamic resource reference, and the bold weight set next is a local
        // value, so it wins over any weight the style sets.
        tekst.SetResourceReference(FrameworkElement.StyleProperty, styl);
        if (pogrubiony) tekst.FontWeight = FontWeights.Bold;
        return tekst;
    }

    /// <summary>Zdanie z pogrubionym początkiem i zwykłą resztą.</summary>
    public static TextBlock TekstZPogrubieniem(string pogrubione, string reszta, string styl = "Pridefen.Styl.Tekst")
    {
        // Starts from an empty block so the two runs added below are its only inlines; no
        // separator is inserted between them, so any space must already be in one of the strings.
        var tekst = Tekst(null, styl);
        tekst.Inlines.Add(new Run(pogrubione) { FontWeight = FontWeights.Bold });
        tekst.Inlines.Add(new Run(reszta));
        return tekst;
    }

    public static TextBlock Etykieta(string tresc, Thickness? margines = null) =>
        Tekst(tresc, "Pridefen.Styl.Etykieta", margines: margines);

    public static PastylkaStanu Pastylka(StanPanelu stan, string tekst) =>
        new() { Stan = stan, Tekst = tekst, HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center };

    public static Button Przycisk(string napis, string styl, Action? klik = null, string? podpowiedz = null,
                                  bool czynny = true, bool akcentowy = false)
    {
        // The button is left-aligned and vertically centred as local values; czynny only sets
        // IsEnabled.
        var przycisk = new Button { Content = napis, IsEnabled = czynny, VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Left };
        // An accented plain button takes the primary look; other styles are already their own.
        przycisk.SetResourceReference(FrameworkElement.StyleProperty,
            akcentowy && styl == "Pridefen.Styl.Przycisk" ? "Pridefen.Styl.PrzyciskGlowny" : styl);
        // A blank or whitespace hint sets no tooltip; a real hint stays visible through
        // ShowOnDisabled even when czynny is false.
        if (!string.IsNullOrWhiteSpace(podpowiedz))
        {
            przycisk.ToolTip = podpowiedz;
            ToolTipService.SetShowOnDisabled(przycisk, true);
        }
        // With klik null no Click handler is attached; otherwise the handler ignores sender and
        // args and just calls klik.
        if (klik is not null) przycisk.Click += (_, _) => klik();
        return przycisk;
    }

    public static WrapPanel Rzad(params UIElement[] elementy)
    {
        // Items wrap onto new lines when the row runs out of width.
        var rzad = new WrapPanel { Orientation = Orientation.Horizontal };
        foreach (var element in elementy)
        {
            // Each FrameworkElement gets a fixed right margin of 8 that replaces its own, the last
            // item included.
            if (element is FrameworkElement fe) fe.Margin = new Thickness(0, 0, 8, 0);
            rzad.Children.Add(element);
        }
        return rzad;
    }

    public static StackPanel Stos(double odstep, params UIElement[] elementy)
    {
        var stos = new StackPanel();
        Dodaj(stos, odstep, elementy);
        return stos;
    }

    /// <summary>
    /// Adds elements with odstep of extra top spacing, skipping null entries; the test uses the
    /// panel's current child count, so calling Dodaj again on a non-empty panel spaces the first
    /// new element too.
    /// </summary>
    public static void Dodaj(Panel stos, double odstep, params UIElement[] elementy)
    {
        foreach (var element in elementy)
        {
            if (element is null) continue;
            if (stos.Children.Count > 0 && element is FrameworkElement fe)
            {
                var m = fe.Margin;
                // The spacing is added to the existing top margin rather than replacing it: with
                // odstep 12 and an element whose top margin is 4, the element ends up with a top
                // margin of 16.
                fe.Margin = new Thickness(m.Left, m.Top + odstep, m.Right, m.Bottom);
            }
            stos.Children.Add(element);
        }
    }

    public static Border Karta(UIElement zawartosc, Thickness? wypelnienie = null)
    {
        var ramka = new Border { Child = zawartosc };
        ramka.SetResourceReference(FrameworkElement.StyleProperty, "Pridefen.Styl.Karta");
        // Padding is set locally only when given; otherwise the card style decides it.
        if (wypelnienie is { } w) ramka.Padding = w;
        return ramka;
    }

    public static Border Panel(string tytul, UIElement tresc, string? opisPaska = null,
                               params UIElement[] wPasku)
    {
        // With LastChildFill the title area, added last, takes the width left after the
        // right-docked group.
        var uklad = new DockPanel { LastChildFill = true };
        var prawa = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        foreach (var element in wPasku)
        {
            // Each bar element gets a left margin of 10 that replaces its own.
            if (element is FrameworkElement fe) fe.Margin = new Thickness(10, 0, 0, 0);
            prawa.Children.Add(element);
        }
        // The right group is docked and added first so it claims the right edge before the title
        // area fills the rest.
        DockPanel.SetDock(prawa, Dock.Right);
        uklad.Children.Add(prawa);

        var lewa = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };
        var naglowek = Tekst(tytul, "Pridefen.Styl.Tekst", pogrubiony: true, margines: new Thickness(0, 0, 14, 0));
        naglowek.VerticalAlignment = VerticalAlignment.Center;
        lewa.Children.Add(naglowek);
        // The description beside the title is added only when opisPaska is not blank.
        if (!string.IsNullOrWhiteSpace(opisPaska))
        {
            var opis = Tekst(opisPaska, "Pridefen.Styl.TekstTrzeci");
            opis.VerticalAlignment = VerticalAlignment.Center;
            lewa.Children.Add(opis);
        }
        uklad.Children.Add(lewa);

        // The bar has rounded top corners of 12.5, square bottom corners, a one-unit bottom line
        // against the content, and at least 44 units of height.
        var pasek = new Border
        {
            Padding = new Thickness(16, 10, 16, 10),
            MinHeight = 44,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = uklad,
            CornerRadius = new CornerRadius(12.5, 12.5, 0, 0)
        };
        pasek.SetResourceReference(Border.BackgroundProperty, "Pridefen.Papier2");
        pasek.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");

        var calosc = new StackPanel();
        calosc.Children.Add(pasek);
        // treść bez własnego marginesu dostaje domyślny odstęp od krawędzi panelu
        if (tresc is FrameworkElement tele && tele.Margin == default) tele.Margin = new Thickness(16, 14, 16, 16);
        calosc.Children.Add(tresc);

        // Top alignment keeps the panel at its content height instead of stretching to its
        // container.
        var ramka = new Border { Child = calosc, VerticalAlignment = VerticalAlignment.Top };
        ramka.SetResourceReference(FrameworkElement.StyleProperty, "Pridefen.Styl.Panel");
        return ramka;
    }

    public static Border Kreska(Thickness? margines = null)
    {
        // A one-unit-high line whose colour comes from the background brush; SnapsToDevicePixels
        // keeps it aligned to whole device pixels.
        var kreska = new Border { Height = 1, Margin = margines ?? new Thickness(0), SnapsToDevicePixels = true };
        kreska.SetResourceReference(Border.BackgroundProperty, "Pridefen.Kreska");
        return kreska;
    }

    /// <summary>Klucze zasobów wstążki według stanu: tło, obwódka, atrament i ikona.</summary>
    public static (string Tlo, string Obwod, string Atrament, string Ikona) BarwyStanu(StanPanelu stan) => stan switch
    {
        StanPanelu.Zablokowana => ("Pridefen.AlarmTlo", "Pridefen.AlarmObwod", "Pridefen.Alarm", "Pridefen.Ikona.Alarm"),
        StanPanelu.Ostrzezenie => ("Pridefen.OstrzezenieTlo", "Pridefen.OstrzezenieObwod", "Pridefen.Ostrzezenie", "Pridefen.Ikona.Zegar"),
        StanPanelu.Aktywna => ("Pridefen.OkTlo", "Pridefen.OkObwod", "Pridefen.Ok", "Pridefen.Ikona.Ptaszek"),
        _ => ("Pridefen.SpokojTlo", "Pridefen.SpokojObwod", "Pridefen.Spokoj", "Pridefen.Ikona.Proba"),
    };

    public static Border Wstazka(StanPanelu stan, string tytul, string tresc, params UIElement[] akcje)
    {
        // BarwyStanu gives Zablokowana, Ostrzezenie and Aktywna their own keys and sends every
        // other state to the calm set, so an unlisted state still gets a full set of colours and
        // an icon.
        var (tlo, obwod, atrament, ikona) = BarwyStanu(stan);
        // The icon is stroke only, with no fill; its geometry is the resource under the state's
        // icon key, scaled uniformly into a 20 by 20 box.
        var sylweta = new Path { Width = 20, Height = 20, Stretch = Stretch.Uniform, StrokeThickness = 2.1,
                                 StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round,
                                 Margin = new Thickness(0, 2, 12, 0), VerticalAlignment = VerticalAlignment.Top };
        sylweta.SetResourceReference(Shape.StrokeProperty, atrament);
        sylweta.SetResourceReference(Path.DataProperty, ikona);

        var naglowek = Tekst(tytul, "Pridefen.Styl.Tekst", pogrubiony: true);
        // The title's foreground is the state's ink colour, set as a local value over the text
        // style.
        naglowek.SetResourceReference(TextBlock.ForegroundProperty, atrament);
        var opis = Tekst(tresc, margines: new Thickness(0, 4, 0, 0));
        // The description is capped at 760 units wide and uses the small font size resource.
        opis.MaxWidth = 760;
        opis.SetResourceReference(TextBlock.FontSizeProperty, "Pridefen.Rozmiar.Maly");

        var srodek = new StackPanel();
        srodek.Children.Add(naglowek);
        srodek.Children.Add(opis);
        // An action row is added only when actions are given; Rzad replaces the margins of those
        // action elements.
        if (akcje.Length > 0)
        {
            var rzad = Rzad(akcje);
            rzad.Margin = new Thickness(0, 12, 0, 0);
            srodek.Children.Add(rzad);
        }

        // Column 0 is sized to the icon, column 1 takes the remaining width for the text.
        var siatka = new Grid();
        siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        siatka.ColumnDefinitions.Add(new ColumnDefinition());
        siatka.Children.Add(sylweta);
        Grid.SetColumn(srodek, 1);
        siatka.Children.Add(srodek);

        var pudelko = new Border
        {
            Padding = new Thickness(16, 14, 16, 14),
            BorderThickness = new Thickness(1.5),
            Child = siatka
        };
        pudelko.SetResourceReference(Border.BackgroundProperty, tlo);
        pudelko.SetResourceReference(Border.BorderBrushProperty, obwod);
        pudelko.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Srednie");
        // The automation name joins title and text with ". ", so "Tytul" and "Tresc" give "Tytul.
        // Tresc".
        AutomationProperties.SetName(pudelko, tytul + ". " + tresc);
        return pudelko;
    }

    /// <summary>Wstążka zbudowana z modelu widoku panelu.</summary>
    public static Border Wstazka(WstazkaKontaPracownika model, params UIElement[] akcje) =>
        Wstazka(model.Stan, model.Tytul, model.Tresc, akcje);

    public static Border Uwaga(string tresc, RodzajUwagi rodzaj = RodzajUwagi.Zwykla, bool pogrubPoczatek = false)
    {
        TextBlock tekst;
        if (pogrubPoczatek)
        {
            var indeks = tresc.IndexOf(": ", StringComparison.Ordinal);
            var indeks2 = tresc.IndexOf(". ", StringComparison.Ordinal);
            // podzial is the position just after the first ": " when that occurs past index 0 and
            // before any ". ", else just after the first ". ", else -1. Example: "Uwaga: limit.
            // Dalej" has ": " at 5 and ". " at 12, so podzial is 6, the bold part is "Uwaga:" and
            // the rest is " limit. Dalej".
            var podzial = indeks is > 0 && (indeks2 < 0 || indeks < indeks2) ? indeks + 1 : (indeks2 >= 0 ? indeks2 + 1 : -1);
            tekst = podzial > 0
                ? TekstZPogrubieniem(tresc[..podzial], tresc[podzial..], "Pridefen.Styl.Tekst")
                : Tekst(tresc, "Pridefen.Styl.Tekst");
        }
        else tekst = Tekst(tresc, "Pridefen.Styl.Tekst");
        // The small font size applies to the whole note, including both runs when the start is
        // bold.
        tekst.SetResourceReference(TextBlock.FontSizeProperty, "Pridefen.Rozmiar.Maly");

        var ramka = new Border { Padding = new Thickness(10, 8, 10, 8),
                                 BorderThickness = new Thickness(1), Child = tekst };
        ramka.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Male");
        // Alarm and warning notes get coloured background and border but keep the style's text
        // colour; any other kind, Zwykla included, gets the paper background, the line colour as
        // border and the secondary ink for text.
        switch (rodzaj)
        {
            case RodzajUwagi.Alarm:
                ramka.SetResourceReference(Border.BackgroundProperty, "Pridefen.AlarmTlo");
                ramka.SetResourceReference(Border.BorderBrushProperty, "Pridefen.AlarmObwod");
                break;
            case RodzajUwagi.Ostrzezenie:
                ramka.SetResourceReference(Border.BackgroundProperty, "Pridefen.OstrzezenieTlo");
                ramka.SetResourceReference(Border.BorderBrushProperty, "Pridefen.OstrzezenieObwod");
                break;
            default:
                ramka.SetResourceReference(Border.BackgroundProperty, "Pridefen.Papier2");
                ramka.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");
                tekst.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Atrament2");
                break;
        }
        return ramka;
    }

    /// <summary>Zdanie o przekroczeniu licencji: część do dwukropka pogrubiona w barwie ostrzeżenia, reszta zwykła.</summary>
    public static Border Nadmiar(string zdanie)
    {
        // Only a ": " past index 0 counts; the sentence is first built as a plain warning note.
        var indeks = zdanie.IndexOf(": ", StringComparison.Ordinal);
        var pudelko = Uwaga(zdanie, RodzajUwagi.Ostrzezenie);
        // The check relies on Uwaga placing the TextBlock directly as the border's Child; without
        // a usable colon the note stays plain.
        if (indeks > 0 && pudelko.Child is TextBlock blok)
        {
            // Clearing is needed because the note already holds the whole sentence; the rebuild
            // then splits it. Example: "Limit: 12 z 10" gives a bold warning-coloured "Limit:" and
            // a plain " 12 z 10".
            blok.Inlines.Clear();
            var ostrzegawczy = new Run(zdanie[..(indeks + 1)]) { FontWeight = FontWeights.Bold };
            ostrzegawczy.SetResourceReference(TextElement.ForegroundProperty, "Pridefen.Ostrzezenie");
            blok.Inlines.Add(ostrzegawczy);
            blok.Inlines.Add(new Run(zdanie[(indeks + 1)..]));
        }
        return pudelko;
    }

    /// <summary>Lista punktów ze znacznikiem „•”.</summary>
    public static StackPanel Punkty(IEnumerable<string> punkty)
    {
        var stos = new StackPanel();
        foreach (var punkt in punkty)
        {
            // Every point after the first gets a top margin of 5; an empty sequence yields an
            // empty stack.
            var siatka = new Grid { Margin = new Thickness(0, stos.Children.Count == 0 ? 0 : 5, 0, 0) };
            // An 18-wide bullet column keeps wrapped lines of a point indented past the bullet.
            siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
            siatka.ColumnDefinitions.Add(new ColumnDefinition());
            siatka.Children.Add(Tekst("•", "Pridefen.Styl.TekstDrugi"));
            var tekstPunktu = Tekst(punkt, "Pridefen.Styl.TekstDrugi");
            Grid.SetColumn(tekstPunktu, 1);
            siatka.Children.Add(tekstPunktu);
            stos.Children.Add(siatka);
        }
        return stos;
    }

    /// <summary>Tor limitu bez nazwy i podpisu: sam pasek wykorzystania.</summary>
    public static PasekLimitu Tor(int uzyte, int limit) => new() { Nazwa = string.Empty, Podpis = string.Empty, Uzyte = uzyte, Limit = limit };

    public static StackPanel Licznik(string etykieta, string liczby, int uzyte, int limit, string podpis)
    {
        // The figures are docked right and added first, so the label fills the space to their
        // left.
        var naglowek = new DockPanel();
        var wartosc = Tekst(liczby, "Pridefen.Styl.Naglowek3");
        DockPanel.SetDock(wartosc, Dock.Right);
        naglowek.Children.Add(wartosc);
        var nazwa = Etykieta(etykieta);
        // The label is bottom-aligned with a 2-unit bottom margin beside the larger figure style.
        nazwa.VerticalAlignment = VerticalAlignment.Bottom;
        nazwa.Margin = new Thickness(0, 0, 12, 2);
        naglowek.Children.Add(nazwa);

        var stos = new StackPanel { MinWidth = 260 };
        stos.Children.Add(naglowek);
        // The bar gets uzyte and limit while the figures come as the separate string liczby;
        // nothing here checks that they agree.
        var tor = Tor(uzyte, limit);
        tor.Margin = new Thickness(0, 6, 0, 0);
        stos.Children.Add(tor);
        // The caption under the bar is added only when podpis is not blank.
        if (!string.IsNullOrWhiteSpace(podpis))
            stos.Children.Add(Tekst(podpis, "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 6, 0, 0)));
        return stos;
    }

    /// <summary>Pole z etykietą i podpisem: etykieta, pole, podpowiedź; przy błędzie podpis w barwie alarmu.</summary>
    public static StackPanel Pole(string etykieta, Control pole, string? pod = null, bool blad = false)
    {
        var stos = new StackPanel();
        stos.Children.Add(Etykieta(etykieta));
        stos.Children.Add(pole);
        // blad is passed to StanPola.SetBlad for the control in every case, but a message appears
        // only when pod is not blank, so an error without a hint shows no text here.
        StanPola.SetBlad(pole, blad);
        if (!string.IsNullOrWhiteSpace(pod))
        {
            var tekstPod = Tekst(pod, "Pridefen.Styl.Etykieta", margines: new Thickness(0, 5, 0, 0));
            // In the error case the hint is semi-bold and uses the alarm colour; otherwise it
            // keeps the label style's colour at normal weight.
            tekstPod.FontWeight = blad ? FontWeights.SemiBold : FontWeights.Normal;
            if (blad) { tekstPod.SetResourceReference(TextBlock.ForegroundProperty, "Pridefen.Alarm"); }
            stos.Children.Add(tekstPod);
        }
        return stos;
    }

    // ---------- Pola wprowadzania ----------

    public static TextBox PoleTekstu(string wartosc, bool tylkoOdczyt = false, string? nazwaDostepnosci = null)
    {
        // A null value becomes an empty string.
        var pole = new TextBox { Text = wartosc ?? string.Empty, IsReadOnly = tylkoOdczyt };
        pole.SetResourceReference(FrameworkElement.StyleProperty, "Pridefen.Styl.Pole");
        // Read-only fields get a separate background and secondary ink, and IsTabStop false takes
        // them out of the Tab order.
        if (tylkoOdczyt)
        {
            pole.SetResourceReference(Control.BackgroundProperty, "Pridefen.Papier3");
            pole.SetResourceReference(Control.ForegroundProperty, "Pridefen.Atrament2");
            pole.IsTabStop = false;
        }
        // The automation name is set only when one is given; PoleHasla below sets it
        // unconditionally.
        if (!string.IsNullOrWhiteSpace(nazwaDostepnosci)) AutomationProperties.SetName(pole, nazwaDostepnosci);
        return pole;
    }

    public static PasswordBox PoleHasla(string nazwaDostepnosci)
    {
        var pole = new PasswordBox();
        pole.SetResourceReference(FrameworkElement.StyleProperty, "Pridefen.Styl.PoleHasla");
        AutomationProperties.SetName(pole, nazwaDostepnosci);
        return pole;
    }

    /// <summary>Przełącznik lub opcja w ramce; zaznaczenie podświetla obwódkę i tło ramki.</summary>
    public static Border Opcja(ToggleButton pole, string tytul, string opis, out TextBlock opisTekst)
    {
        var tresc = new StackPanel();
        tresc.Children.Add(Tekst(tytul, "Pridefen.Styl.Tekst", pogrubiony: true));
        // The description block goes back through out; its visibility is decided only here, so
        // text given later to an option created with a blank description stays collapsed until the
        // caller changes Visibility.
        opisTekst = Tekst(opis, "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 2, 0, 0));
        opisTekst.Visibility = string.IsNullOrWhiteSpace(opis) ? Visibility.Collapsed : Visibility.Visible;
        tresc.Children.Add(opisTekst);
        pole.Content = tresc;
        // A RadioButton gets the choice style; every other ToggleButton, a CheckBox included, gets
        // the switch style.
        pole.SetResourceReference(FrameworkElement.StyleProperty, pole is RadioButton ? "Pridefen.Styl.Wybor" : "Pridefen.Styl.Przelacznik");
        AutomationProperties.SetName(pole, tytul);

        Border ramka = new()
        {
            Padding = new Thickness(12, 10, 12, 10),
            BorderThickness = new Thickness(1.5),
            Child = pole,
            Cursor = Cursors.Hand
        };
        // IsChecked must be exactly true to light the frame; null counts as unchecked. Swiec runs
        // once before returning for the starting state and again on every Checked and Unchecked.
        void Swiec()
        {
            var zaznaczony = pole.IsChecked == true;
            ramka.SetResourceReference(Border.BorderBrushProperty, zaznaczony ? "Pridefen.Akcent" : "Pridefen.Kreska");
            ramka.SetResourceReference(Border.BackgroundProperty, zaznaczony ? "Pridefen.AkcentTlo" : "Pridefen.Papier");
        }
        ramka.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Srednie");
        pole.Checked += (_, _) => Swiec();
        pole.Unchecked += (_, _) => Swiec();
        ramka.MouseLeftButtonUp += (_, e) =>
        {
            // Only presses whose OriginalSource is the border itself, its padding area, are
            // handled; presses inside the button come from other elements and are left to the
            // button. A radio button is only ever set to checked, any other toggle flips between
            // true and false.
            if (ReferenceEquals(e.OriginalSource, ramka))
                pole.IsChecked = pole is RadioButton || pole.IsChecked != true;
        };
        Swiec();
        return ramka;
    }

    /// <summary>Układ dwóch kolumn: lewa szersza według proporcji, prawa o szerokości jednej części.</summary>
    public static Grid Uklad(UIElement lewa, UIElement prawa, double proporcja = 1.35)
    {
        var siatka = new Grid();
        // Star widths split the space left after the fixed 14-unit gap: with the default 1.35 the
        // left column gets 1.35/2.35, about 57%, and the right about 43%.
        siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(proporcja, GridUnitType.Star) });
        siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Both sides are top-aligned so the shorter one does not stretch to the row height.
        if (lewa is FrameworkElement feL) feL.VerticalAlignment = VerticalAlignment.Top;
        if (prawa is FrameworkElement feP) feP.VerticalAlignment = VerticalAlignment.Top;
        siatka.Children.Add(lewa);
        Grid.SetColumn(prawa, 2);
        siatka.Children.Add(prawa);
        return siatka;
    }

    /// <summary>Formularz w dwóch kolumnach; pary (element, czy rozciągnięty na całą szerokość).</summary>
    public static Grid Formularz(params (UIElement Element, bool CalaSzerokosc)[] pola)
    {
        var siatka = new Grid();
        siatka.ColumnDefinitions.Add(new ColumnDefinition());
        siatka.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
        siatka.ColumnDefinitions.Add(new ColumnDefinition());
        // kolumna starts at 2 so the first field opens row 0.
        var wiersz = -1; var kolumna = 2;
        foreach (var (element, cala) in pola)
        {
            // A full-width field, or any field after one in the right column, opens a new Auto row
            // at column 0; otherwise the field takes column 2 of the current row. Example:
            // (A,false),(B,false),(C,true),(D,false) puts A at row 0 column 0, B at row 0 column
            // 2, C on row 1 across all three columns, D at row 2 column 0.
            if (cala || kolumna == 2) { wiersz++; kolumna = 0; siatka.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); }
            else kolumna = 2;
            // Every element from row 1 on gets a top margin of 14 that replaces its own; row 0
            // elements keep theirs.
            if (element is FrameworkElement fe && wiersz > 0) fe.Margin = new Thickness(0, 14, 0, 0);
            Grid.SetRow(element, wiersz);
            Grid.SetColumn(element, kolumna);
            // After a full-width field kolumna is set to 2 so the next field starts a new row.
            if (cala) { Grid.SetColumnSpan(element, 3); kolumna = 2; }
            siatka.Children.Add(element);
        }
        return siatka;
    }

    /// <summary>Przewijanie: pionowo w razie potrzeby, poziomo nigdy, Padding 20/20/20/28.</summary>
    public static ScrollViewer Przewijanie(UIElement zawartosc) => new()
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        Padding = new Thickness(20, 20, 20, 28),
        Content = zawartosc
    };
}
