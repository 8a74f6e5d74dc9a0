using System;
using System.Windows;
using System.Windows.Controls;

using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Wpf.Kontrolki;

using static ZensaLor.Ui.Presentation.Mapowanie.ZdaniaKontPracowniczych;

namespace ZensaLor.Ui.Wpf.Ekrany;

/// <summary>
/// Sekcja kont pracowniczych jednej licencji na stronie szczegółów: stanowiska z kto i od kiedy
/// siedzi, konta z dostępem i unieważnienie. Pokazuje się tylko dla licencji polubionej
/// (P-14), która forma z dodatkiem P-4 istnieje.
/// <para>
/// Sama jest dzierżawcą: do szczegółów wchodzi się z kilku ekranów, który nie znają tej sprawy,
/// i każdy dosiada ją innym kluczem. Ekran tylko otwiera ją, zamyka i używa.
/// </para>
/// </summary>
internal sealed class SekcjaKontLicencji : UserControl
{
    private readonly OperacjeKontPracowniczych _operacje;
    private readonly string _kluczLicencji;
    private readonly bool _wlascicielTutaj;
    private readonly Func<string> _nazwaWlasciciela;
    /// <summary>
    /// The host control takes no focus itself, so keyboard focus goes straight to the buttons
    /// inside.
    /// </summary>
    private readonly ContentControl _tresc = new() { Focusable = false };

    public SekcjaKontLicencji(OperacjeKontPracowniczych operacje, string kluczLicencji,
        bool wlascicielTutaj, Func<string> nazwaWlasciciela)
    {
        _operacje = operacje ?? throw new ArgumentNullException(nameof(operacje));
        // A null key is stored as an empty string, so every lookup below gets a string rather than
        // null.
        _kluczLicencji = kluczLicencji ?? string.Empty;
        _wlascicielTutaj = wlascicielTutaj;
        // This is not null-checked, but it is called on every rebuild and every read of
        // TenKomputer once a licence exists, so it must not be null.
        _nazwaWlasciciela = nazwaWlasciciela;
        Content = _tresc;
        // The section stays hidden until the first rebuild finds a licence for the key.
        Visibility = Visibility.Collapsed;
        // Subskrypcję trzymamy, gdy widzimy szczegóły. Gdy wychodzimy, stan przestaje nas obchodzić,
        // a po powrocie nowa sekcja wczyta go od nowa.
        Loaded += (_, _) =>
        {
            // Loaded can fire again after the control returns to the tree. The paired removal in
            // Unloaded keeps at most one handler attached, and rebuilding here picks up anything
            // loaded while detached.
            Stan.Wczytano += PoWczytaniu;
            Przebuduj();
        };
        Unloaded += (_, _) => Stan.Wczytano -= PoWczytaniu;
    }

    private StanKontPracowniczych Stan => _operacje.Stan;

    /// <summary>Licencja tej sekcji. Wskaźnik, nie kopia: kopia licznika stanowisk albo karty karmiłyby grube stopki stanem równie nieaktualnym co tekst błędu.</summary>
    internal LicencjaFirmy Licencja => Stan.LicencjaPoKluczu(_kluczLicencji);

    internal OperacjeKontPracowniczych Operacje => _operacje;

    /// <summary>Wiersz z tego komputera, jeśli tu siedzimy.</summary>
    internal KomputerLicencji TenKomputer
    {
        get
        {
            var licencja = Licencja;
            if (licencja is null) return null;
            // This queries the state afresh on each read and returns the first row marked as this
            // computer, or null.
            foreach (var komputer in Stan.Komputery(licencja.Id, _wlascicielTutaj, _nazwaWlasciciela()))
                if (komputer.TenKomputer) return komputer;
            return null;
        }
    }

    private void PoWczytaniu(object nadawca, EventArgs e)
    {
        // Wczytano may be raised off the UI thread. In that case the rebuild is queued on the
        // dispatcher and reads the state as it is when it runs.
        if (!Dispatcher.CheckAccess()) Dispatcher.BeginInvoke((Action)Przebuduj);
        else Przebuduj();
    }

    private void Przebuduj()
    {
        var licencja = Licencja;
        // A licence can disappear after a reload. The section then drops its old content and
        // collapses again.
        if (licencja is null)
        {
            _tresc.Content = null;
            Visibility = Visibility.Collapsed;
            return;
        }
        Visibility = Visibility.Visible;
        var panel = new StackPanel();
        Budulec.Dodaj(panel, 14,
            KontaZDostepem(licencja),
            Uniewaznienie(licencja));
        // The whole content is replaced on each rebuild, so buttons always capture the licence and
        // rows from the latest state.
        _tresc.Content = Budulec.Uklad(Stanowiska(licencja), panel);
    }

    private UIElement Stanowiska(LicencjaFirmy licencja)
    {
        var komputery = new StackPanel();
        foreach (var komputer in Stan.Komputery(licencja.Id, _wlascicielTutaj, _nazwaWlasciciela()))
            Budulec.Dodaj(komputery, 12, Komputer(licencja, komputer));
        // The empty message must be checked before the terminal-server note is added; afterwards
        // the count is never zero.
        if (komputery.Children.Count == 0)
            komputery.Children.Add(Budulec.Tekst(
                "Żaden komputer nie zajmuje jeszcze stanowiska tej licencji.", "Pridefen.Styl.TekstTrzeci"));

        // Stanowiska z P-7 bierzemy z licencji: naliczono je przy wydaniu, nie zliczamy miejsc.
        // Gdy licencja nie ma limitu, liczy tylko to, ilu zajęło.
        komputery.Children.Add(Budulec.Tekst(
            "Na serwerze terminali każda osoba zajmuje osobne stanowisko.", "Pridefen.Styl.TekstTrzeci",
            margines: new Thickness(0, 12, 0, 0)));
        // A limit of zero or less means no limit, giving 0 and the Ok pill. For example, 3 of 4
        // gives 0.75, a warning. 4 of 4 gives an error, and so does an overfilled 5 of 4.
        var zajetosc = licencja.Stanowiska <= 0 ? 0 : (double)licencja.Zajete / licencja.Stanowiska;
        var pastylka = Budulec.Pastylka(
            zajetosc >= 1.0 ? StanPanelu.Zablokowana : zajetosc >= 0.75 ? StanPanelu.Ostrzezenie : StanPanelu.Aktywna,
            licencja.Stanowiska > 0
                ? licencja.Zajete + " z " + licencja.Stanowiska + " zajęte"
                : licencja.Zajete + " zajęte");
        return Budulec.Panel("Stanowiska", komputery, null, pastylka);
    }

    private UIElement Komputer(LicencjaFirmy licencja, KomputerLicencji komputer)
    {
        var glowa = new DockPanel();
        if (komputer.TenKomputer)
        {
            // Klucz z tego komputera zwalnia go bez mailowania: serwer pyta, czy odciąć, lokalny
            // pomocnik go zdejmuje, a serwer dopiero wtedy usuwa wiersz. Gdy pomocnika nie ma albo
            // nie rozpozna komputera, serwer nie zdejmuje miejsca, żeby nie zostawić kopii drugiego
            // komputera, a przycisk wraca i prosi o zwolnienie przez Pridefen.
            var zwolnij = Budulec.Przycisk("Zwolnij ten komputer", "Pridefen.Styl.PrzyciskMaly",
                () => Nawigator.BezPrzewracaniaHosta(() => _operacje.ZwolnijKomputerAsync(licencja, komputer, _kluczLicencji)),
                null, komputer.MoznaZwolnicKomputer);
            DockPanel.SetDock(zwolnij, Dock.Right);
            zwolnij.Margin = new Thickness(10, 0, 0, 0);
            glowa.Children.Add(zwolnij);
        }
        var nazwa = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };
        var etykieta = Budulec.Tekst(komputer.Nazwa, "Pridefen.Styl.Tekst", true);
        etykieta.Margin = new Thickness(0, 0, 10, 0);
        etykieta.VerticalAlignment = VerticalAlignment.Center;
        nazwa.Children.Add(etykieta);
        if (komputer.TenKomputer)
        {
            var poznaje = Budulec.Pastylka(StanPanelu.Spokoj, "Ten komputer");
            poznaje.Margin = new Thickness(0, 0, 10, 0);
            nazwa.Children.Add(poznaje);
        }
        var uzytkownik = Budulec.Tekst(komputer.Opis, "Pridefen.Styl.TekstTrzeci");
        uzytkownik.VerticalAlignment = VerticalAlignment.Center;
        nazwa.Children.Add(uzytkownik);
        glowa.Children.Add(nazwa);
        var naglowek = new Border
        {
            Padding = new Thickness(14, 10, 14, 10),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = glowa
        };
        // Resource references rather than fixed brushes let the header follow theme changes
        // without a rebuild.
        naglowek.SetResourceReference(Border.BackgroundProperty, "Pridefen.Papier2");
        naglowek.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");

        var wiersze = new StackPanel();
        wiersze.Children.Add(naglowek);
        foreach (var miejsce in komputer.Miejsca)
        {
            // The header is the first child, so a separator goes only between places, never
            // between the header and the first place.
            if (wiersze.Children.Count > 1) wiersze.Children.Add(Budulec.Kreska());
            wiersze.Children.Add(Miejsce(licencja, miejsce));
        }

        var obramowanie = new Border
        {
            BorderThickness = new Thickness(1.5),
            Child = wiersze,
            ClipToBounds = true
        };
        obramowanie.SetResourceReference(Border.BorderBrushProperty, "Pridefen.Kreska");
        obramowanie.SetResourceReference(Border.CornerRadiusProperty, "Pridefen.Zaokraglenie.Srednie");
        return obramowanie;
    }

    private UIElement Miejsce(LicencjaFirmy licencja, MiejsceNaKomputerze miejsce)
    {
        var osoba = new WrapPanel();
        var kto = Budulec.Tekst(miejsce.Kto, "Pridefen.Styl.Tekst");
        kto.FontWeight = System.Windows.FontWeights.SemiBold;
        kto.Margin = new Thickness(0, 0, 8, 0);
        kto.VerticalAlignment = VerticalAlignment.Center;
        osoba.Children.Add(kto);
        if (miejsce.CzekaNaPridefen)
            osoba.Children.Add(Budulec.Pastylka(StanPanelu.Ostrzezenie, "Czeka na zwolnienie przez Pridefen"));

        var opis = new StackPanel { Margin = new Thickness(0, 0, 14, 0) };
        opis.Children.Add(osoba);
        opis.Children.Add(Budulec.Tekst(miejsce.Opis, "Pridefen.Styl.TekstTrzeci",
            margines: new Thickness(0, 2, 0, 0)));

        // Gdy zwolnienia przez klucz nie trzeba, klient nie ma po co do mnie pisać.
        // Gdy trzeba, podpowiadam coś lepszego niż brak przycisku: czeka na Pridefen.
        var zwolnij = Budulec.Przycisk("Zwolnij", "Pridefen.Styl.PrzyciskMaly",
            () => Nawigator.BezPrzewracaniaHosta(() => _operacje.ZwolnijAsync(licencja, miejsce.IdKonta, _kluczLicencji)),
            miejsce.MoznaZwolnic ? null : miejsce.PowodBlokady ?? "Czeka na zwolnienie przez Pridefen",
            miejsce.MoznaZwolnic);

        var wiersz = new Grid { Margin = new Thickness(14, 10, 14, 10) };
        wiersz.ColumnDefinitions.Add(new ColumnDefinition());
        wiersz.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        wiersz.Children.Add(opis);
        Grid.SetColumn(zwolnij, 1);
        wiersz.Children.Add(zwolnij);
        return wiersz;
    }

    private UIElement KontaZDostepem(LicencjaFirmy licencja)
    {
        var konta = new StackPanel();
        foreach (var pracownik in Stan.KontaZDostepem(licencja.Id))
        {
            // Separators go only between accounts, so the count stays zero when there are none,
            // which the empty check below relies on.
            if (konta.Children.Count > 0) konta.Children.Add(Budulec.Kreska(margines: new Thickness(0, 12, 0, 12)));
            var imie = new WrapPanel();
            var nazwa = Budulec.Tekst(pracownik.Nazwa, "Pridefen.Styl.Tekst");
            nazwa.FontWeight = System.Windows.FontWeights.SemiBold;
            nazwa.Margin = new Thickness(0, 0, 8, 0);
            nazwa.VerticalAlignment = VerticalAlignment.Center;
            imie.Children.Add(nazwa);
            imie.Children.Add(Budulec.Pastylka(pracownik.StanPastylki, pracownik.EtykietaPastylki));
            var wiersz = new StackPanel();
            wiersz.Children.Add(imie);
            wiersz.Children.Add(Budulec.Tekst(OpisKontaZDostepem(pracownik, licencja.Id),
                "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 4, 0, 0)));
            konta.Children.Add(wiersz);
        }
        if (konta.Children.Count == 0)
            konta.Children.Add(Budulec.Tekst(
                "Żaden pracownik nie ma jeszcze dostępu do tej licencji.", "Pridefen.Styl.TekstTrzeci"));

        var edytuj = Budulec.Przycisk("Edytuj", "Pridefen.Styl.PrzyciskMaly",
            () => Nawigator.BezPrzewracaniaHosta(() => _operacje.EdytujDostepAsync(licencja)));
        return Budulec.Panel("Konta z dostępem", konta, null, edytuj);
    }

    private UIElement Uniewaznienie(LicencjaFirmy licencja)
    {
        var panel = new StackPanel();
        panel.Children.Add(Budulec.Tekst(
            "Pracownicy klucza nie dostają, logują się swoim kontem. Unieważnij klucz, gdy poznał go ktoś, kto nie powinien, np. były pracownik.",
            "Pridefen.Styl.TekstTrzeci"));
        var unieważnij = Budulec.Przycisk("Unieważnij klucz licencji", "Pridefen.Styl.Przycisk",
            () => Nawigator.BezPrzewracaniaHosta(() => _operacje.UniewaznijKluczAsync(licencja)));
        unieważnij.Margin = new Thickness(0, 12, 0, 0);
        panel.Children.Add(unieważnij);
        return Budulec.Panel("Bezpieczeństwo licencji", panel);
    }
}
