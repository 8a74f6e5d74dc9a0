/*
 * Builds the WPF dialog panels for account management. There are plain question and information
 * dialogs built from a PytanieKonta, an invitation form kept in two-way sync with a
 * StanZaproszenia, and checkbox or radio pickers for adding programs, releasing a seat and editing
 * one license's access. Each method builds a StackPanel from Budulec helpers and wraps it in a
 * DialogPanelu with a cancel button named Nie and a confirm button named Tak. The confirm action
 * is a Func<Task<bool>> that closes over local selection state, and control events keep that state
 * current. Overuse warnings are rebuilt every time the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ZensaLor.Ui.Presentation;
using ZensaLor.Ui.Presentation.Mapowanie;
using ZensaLor.Ui.Presentation.Modele;
using ZensaLor.Ui.Wpf.Kontrolki;

namespace ZensaLor.Ui.Wpf.Dialogi;

/// <summary>Gotowe formy dialogów zarządzania kontem.</summary>
internal static class BudowaDialogow
{
    /// <summary>Nazwa i zdanie najważniejszego przycisku dialogu pytania.</summary>
    public const string Tak = "tak", Nie = "nie";
    /// <summary>Środek pytania o konto: osoba, akapity i punkty oraz uwaga (zwykła albo ostrzegawcza).</summary>
    public static StackPanel Srodek(PytanieKonta pytanie)
    {
        // Blocks are stacked through Budulec.Dodaj with a spacing of 12. When Osoba is null, null
        // is passed to Dodaj in place of a text block.
        var panel = new StackPanel();
        Budulec.Dodaj(panel, 12, pytanie.Osoba is null ? null : Budulec.Tekst(pytanie.Osoba, "Pridefen.Styl.Tekst"));
        foreach (var akapit in pytanie.Akapity)
        {
            Budulec.Dodaj(panel, 12, Budulec.Tekst(akapit, "Pridefen.Styl.TekstDrugi"));
        }

        // The bullet list is built only when there is at least one point.
        if (pytanie.Punkty.Count > 0)
        {
            Budulec.Dodaj(panel, 12, Budulec.Punkty(pytanie.Punkty));
        }

        // The last argument marks the note as a warning only for RodzajUwagi.Ostrzezenie. Every
        // other kind passes false.
        if (pytanie.Uwaga is not null)
        {
            Budulec.Dodaj(panel, 12, Budulec.Uwaga(pytanie.Uwaga,
                pytanie.RodzajUwagi, pytanie.RodzajUwagi == RodzajUwagi.Ostrzezenie));
        }

        return panel;
    }

    /// <summary>Pyta o potwierdzenie i dopiero po pozytywnej odpowiedzi wykonuje akcję.</summary>
    public static DialogPanelu Pytanie(PytanieKonta pytanie, Func<Task<bool>>? akcja = null)
        => new(
            pytanie.Tytul,
            Srodek(pytanie),
            new PrzyciskDialogu(Nie, "Anuluj", "Pridefen.Styl.Przycisk"),
            new PrzyciskDialogu(Tak, pytanie.NapisPotwierdzenia,
                pytanie.Niszczace ? "Pridefen.Styl.PrzyciskNiszczacy" : "Pridefen.Styl.PrzyciskGlowny", akcja));

    /// <summary>Informuje, ale nie pyta — po odpowiedzi dialog znika.</summary>
    public static DialogPanelu Informacja(PytanieKonta pytanie)
        => new(pytanie.Tytul, Srodek(pytanie),
            new PrzyciskDialogu(Tak, pytanie.NapisPotwierdzenia, "Pridefen.Styl.PrzyciskGlowny"));

    /// <summary>
    /// Tabliczka dodania firmie miejsca pracownika — e-mail, imię, nazwisko i wybór programów,
    /// do których pracownik dostanie dostęp.
    /// </summary>
    public static DialogPanelu Zaproszenie(StanZaproszenia stan, Action<PytanieKonta> poWyslaniu)
    {
        // Every field and checkbox writes straight into stan. Changes that stan announces through
        // PropertyChanged rebuild the email message, the warnings and the error frame, and can
        // lock the dialog's buttons.
        var panel = new StackPanel();

        var poleEmail = Budulec.PoleTekstu(stan.Email, false, "Adres e-mail pracownika");
        var poleImie = Budulec.PoleTekstu(stan.Imie, false, "Imię");
        var poleNazwisko = Budulec.PoleTekstu(stan.Nazwisko, false, "Nazwisko");
        // Each text change is copied into stan, so stan holds the current field contents whenever
        // WyslijAsync runs.
        poleEmail.TextChanged += (_, _) => stan.Email = poleEmail.Text;
        poleImie.TextChanged += (_, _) => stan.Imie = poleImie.Text;
        poleNazwisko.TextChanged += (_, _) => stan.Nazwisko = poleNazwisko.Text;

        // Imię i nazwisko w rzędzie, e-mail nad nimi, komunikat pod nim: podpowiedź albo błąd adresu.
        var miejsceEmaila = new ContentControl { Focusable = false };

        // The same TextBox is wrapped again on every call, so typed text survives the rebuild. It
        // must first leave its previous parent panel, because WPF will not add an element that is
        // still the child of another panel.
        void ZlozEmail()
        {
            if (poleEmail.Parent is Panel bylo)
            {
                bylo.Children.Remove(poleEmail);
            }

            // Below the field goes the email error when there is one, otherwise the hint. The last
            // argument flags the error styling.
            miejsceEmaila.Content = Budulec.Pole(
                "Adres e-mail pracownika",
                poleEmail,
                stan.BladEmaila ?? "Na ten adres wyślemy link. Będzie też loginem pracownika.",
                stan.BladEmaila is not null);
        }

        // Built once up front so the form has its email row before any refresh runs.
        ZlozEmail();
        panel.Children.Add(Budulec.Formularz(
            (miejsceEmaila, true),
            (Budulec.Pole("Imię", poleImie), false),
            (Budulec.Pole("Nazwisko", poleNazwisko), false)));

        var dostep = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        dostep.Children.Add(Budulec.Etykieta("Dostęp do programów"));
        dostep.Children.Add(Budulec.Tekst("Zaznacz jeden program, kilka albo wszystkie. Pracownik zobaczy i aktywuje tylko zaznaczone. Zmienisz to później w szczegółach pracownika.",
            "Pridefen.Styl.TekstTrzeci", margines: new Thickness(0, 3, 0, 7)));
        var lista = new StackPanel();
        foreach (var licencja in stan.Licencje)
        {
            // Each box starts from stan's saved selection. Every later toggle is passed to
            // stan.Zaznacz, so the selection lives only in stan.
            var pole = new CheckBox { IsChecked = stan.Zaznaczona(licencja.Id) };
            var biezaca = licencja;
            pole.Checked += (_, _) => stan.Zaznacz(biezaca.Id, true);
            pole.Unchecked += (_, _) => stan.Zaznacz(biezaca.Id, false);
            var kafelek = Budulec.Opcja(pole, licencja.NazwaZPoziomem, stan.OpisLicencji(licencja), out _);
            Budulec.Dodaj(lista, 8, kafelek);
        }

        // With no licenses the list shows a note in place of checkboxes, and the invitation can
        // still be sent.
        if (stan.Licencje.Count == 0)
        {
            lista.Children.Add(Budulec.Tekst(
                "Nie masz czynnych licencji. Pracownika możesz zaprosić teraz, a programy dodać później.",
                "Pridefen.Styl.TekstTrzeci"));
        }

        dostep.Children.Add(lista);
        panel.Children.Add(dostep);

        // This container stays in place. OdswiezOstrzezenia clears and refills it on each call, so
        // repeated calls never stack duplicate warnings.
        var miejsceOstrzezen = new StackPanel();
        panel.Children.Add(miejsceOstrzezen);

        void OdswiezOstrzezenia()
        {
            miejsceOstrzezen.Children.Clear();
            foreach (var ostrzezenie in stan.Ostrzezenia)
            {
                var tablica = Budulec.Nadmiar(ostrzezenie);
                tablica.Margin = new Thickness(0, 12, 0, 0);
                miejsceOstrzezen.Children.Add(tablica);
            }
        }

        // Błąd pod polami — wprost nad przyciskiem, którego dotyczy, a nie zbiorczo pod żadnym.
        var ramkaBledu = new ContentControl { Focusable = false };
        // The plain information note sits above the error frame. It is built once, and only its
        // visibility changes later.
        var informacja = Budulec.Uwaga(stan.Informacja, RodzajUwagi.Zwykla, false);
        informacja.Margin = new Thickness(0, 12, 0, 0);
        panel.Children.Add(informacja);
        panel.Children.Add(ramkaBledu);
        // Fills the warnings once for the state the dialog opens with.
        OdswiezOstrzezenia();

        // dialog stays null until it is assigned below. OdswiezBlad checks for that, so a refresh
        // that runs earlier skips the button changes.
        DialogPanelu dialog = null!;

        // Rebuilds the email row first so a new or cleared BladEmaila shows up, then shows or
        // empties the general error frame.
        void OdswiezBlad()
        {
            ZlozEmail();

            if (stan.BladOgolny is null)
            {
                ramkaBledu.Content = null;
            }
            else
            {
                var blad = Budulec.Uwaga(stan.BladOgolny, RodzajUwagi.Ostrzezenie, true);
                blad.Margin = new Thickness(0, 12, 0, 0);
                ramkaBledu.Content = blad;
                // The information note is hidden only in this branch, when a general error exists
                // and stan is blocked.
                informacja.Visibility = stan.Zablokowane ? Visibility.Collapsed : Visibility.Visible;
            }

            // When stan is blocked, confirm is disabled and tagged "wygaszony", and cancel is
            // relabelled "Zamknij", so the user can only close the dialog.
            if (dialog is not null && stan.Zablokowane)
            {
                if (dialog.Przycisk(Tak)?.Kontrolka is { } potwierdz)
                {
                    potwierdz.IsEnabled = false;
                    potwierdz.Tag = "wygaszony";
                }

                if (dialog.Przycisk(Nie)?.Kontrolka is { } anuluj)
                {
                    anuluj.Content = "Zamknij";
                }
            }
        }

        // Only warnings and the three error or lock properties trigger a refresh. Any other
        // property name is ignored.
        stan.PropertyChanged += (_, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(StanZaproszenia.Ostrzezenia):
                    OdswiezOstrzezenia();
                    break;
                case nameof(StanZaproszenia.BladEmaila):
                case nameof(StanZaproszenia.BladOgolny):
                case nameof(StanZaproszenia.Zablokowane):
                    OdswiezBlad();
                    break;
            }
        };

        // WyslijAsync yields a PytanieKonta or null. Only a non-null result reaches poWyslaniu,
        // which gets that result.
        async Task<bool> Zapisz()
        {
            var dowod = await stan.WyslijAsync();
            if (dowod is null)
            {
                return false; // dialog zostaje otwarty, błąd widać przy polach
            }

            poWyslaniu(dowod);
            return true;
        }

        dialog = new DialogPanelu("Zaproś pracownika", panel,
            new PrzyciskDialogu(Nie, "Anuluj", "Pridefen.Styl.Przycisk"),
            new PrzyciskDialogu(Tak, "Wyślij zaproszenie", "Pridefen.Styl.PrzyciskGlowny", Zapisz));

        // By the time the panel loads, dialog has been assigned. This refresh therefore also
        // applies a lock that was already set before the dialog was shown, and then puts focus on
        // the email field.
        panel.Loaded += (_, _) =>
        {
            OdswiezBlad();
            poleEmail.Focus();
        };

        return dialog;
    }

    /// <summary>
    /// Tabliczka dołożenia pracownikowi czynnych licencji firmy, do których nie ma jeszcze dostępu.
    /// </summary>
    public static DialogPanelu DodanieProgramu(
        StanKontPracowniczych konta, WierszPracownika pracownik,
        Func<IReadOnlyList<int>, Task<bool>> zapisz)
    {
        // Offers only the company licenses the worker lacks. The picked ids are kept in the local
        // zaznaczone set, and the save callback receives them.
        var pytanie = ZdaniaKontPracowniczych.DodanieProgramu(pracownik);

        var licencje = konta.LicencjeBezDostepu(pracownik.Id);
        var zaznaczone = new HashSet<int>();

        var panel = new StackPanel();
        Budulec.Dodaj(panel, 12, Budulec.Tekst(pytanie.Osoba, "Pridefen.Styl.Tekst"));
        foreach (var akapit in pytanie.Akapity)
        {
            Budulec.Dodaj(panel, 12, Budulec.Tekst(akapit, "Pridefen.Styl.TekstTrzeci"));
        }

        var lista = new StackPanel();
        var ostrzezenia = new StackPanel();

        // For each picked license, the holder count passed to Nadmiar is the current number plus
        // one for this worker: 4 current holders are checked as 5. A non-null text becomes a
        // warning board.
        void OdswiezOstrzezenia()
        {
            ostrzezenia.Children.Clear();
            foreach (var licencja in licencje)
            {
                if (!zaznaczone.Contains(licencja.Id))
                {
                    continue;
                }

                var nadmiar = ZdaniaKontPracowniczych.Nadmiar(licencja, konta.OsobZDostepem(licencja.Id) + 1,
                    konta.StanowiskaWlasciciela(licencja.Id));
                if (nadmiar is not null)
                {
                    Budulec.Dodaj(ostrzezenia, 12, Budulec.Nadmiar(nadmiar));
                }
            }
        }

        // Gdy do wyboru jest tylko jedna licencja, pole jest od razu zaznaczone.
        foreach (var licencja in licencje)
        {
            // A lone license starts checked. The id is also added by hand, because IsChecked is
            // set before the Checked handler is attached, so that handler never runs for the
            // initial value.
            var pole = new CheckBox { IsChecked = licencje.Count == 1 };
            if (licencje.Count == 1)
            {
                zaznaczone.Add(licencja.Id);
            }

            var biezaca = licencja;
            pole.Checked += (_, _) =>
            {
                zaznaczone.Add(biezaca.Id);
                OdswiezOstrzezenia();
            };
            pole.Unchecked += (_, _) =>
            {
                zaznaczone.Remove(biezaca.Id);
                OdswiezOstrzezenia();
            };

            // The description uses the holder count at build time and is not refreshed when boxes
            // change.
            var kafelek = Budulec.Opcja(pole, licencja.NazwaZPoziomem,
                ZdaniaKontPracowniczych.OpisOpcjiLicencji(licencja, konta.OsobZDostepem(licencja.Id)), out _);
            Budulec.Dodaj(lista, 8, kafelek);
        }

        if (licencje.Count == 0)
        {
            lista.Children.Add(Budulec.Tekst("Pracownik ma już dostęp do wszystkich Twoich czynnych licencji.",
                "Pridefen.Styl.TekstTrzeci"));
        }

        Budulec.Dodaj(panel, 12, lista);
        panel.Children.Add(ostrzezenia);
        // This first refresh shows a warning for a lone preselected license right away.
        OdswiezOstrzezenia();

        if (pytanie.Uwaga is not null)
        {
            Budulec.Dodaj(panel, 12, Budulec.Tekst(pytanie.Uwaga, "Pridefen.Styl.TekstDrugi"));
        }

        // The set is copied into a list at click time, so the callback gets the selection as it
        // stood when confirm was pressed.
        return new DialogPanelu(pytanie.Tytul, panel,
            new PrzyciskDialogu(Nie, "Anuluj", "Pridefen.Styl.Przycisk"),
            new PrzyciskDialogu(Tak, pytanie.NapisPotwierdzenia, "Pridefen.Styl.PrzyciskGlowny",
                () => zapisz([.. zaznaczone])));
    }

    /// <summary>
    /// Tabliczka wyboru osoby, której stanowisko zwolnić — punkty wyboru, bo wybór jest jeden.
    /// Bez <paramref name="zaznaczona"/> zaznaczona jest pierwsza osoba.
    /// </summary>
    public static DialogPanelu WyborOsoby(
        IReadOnlyList<(int? Id, string Nazwa, string Opis)> osoby,
        Func<int?, Task<bool>> wybrano,
        int? zaznaczona = null)
    {
        // Single choice among people. wybor holds the chosen Id, and the destructive confirm
        // passes it to wybrano.
        var panel = new StackPanel();
        Budulec.Dodaj(panel, 12, Budulec.Tekst(ZdaniaKontPracowniczych.OpisWyboruOsoby, "Pridefen.Styl.TekstDrugi"));

        var lista = new StackPanel();
        AutomationProperties.SetName(lista, "Czyje stanowisko zwolnić");

        // Ids are nullable, so a null wybor can mean either that nothing matched or that the
        // chosen entry has a null Id.
        int? wybor = null;
        // A fresh group name per dialog keeps these radio buttons apart from any other named radio
        // group in the same window.
        var grupa = "Osoba" + Guid.NewGuid().ToString("N");
        for (var i = 0; i < osoby.Count; i++)
        {
            var (id, nazwa, opis) = osoby[i];
            // Without zaznaczona the first entry is checked. Otherwise the entry whose id matches
            // is checked: with ids 3 and 7 and zaznaczona 7, the second one. If nothing matches,
            // none is checked and wybor stays null.
            var zaznaczone = zaznaczona is null ? i == 0 : id == zaznaczona;
            var kontrolka = new RadioButton
            {
                GroupName = grupa,
                IsChecked = zaznaczone
            };

            if (zaznaczone)
            {
                // Set directly, because the Checked handler below is attached after IsChecked and
                // does not run for the initial value.
                wybor = id;
            }

            // Only Checked is handled. Checking one button in the group unchecks the others, and
            // the newly checked one overwrites wybor.
            kontrolka.Checked += (_, _) => wybor = id;

            var kafelek = Budulec.Opcja(kontrolka, nazwa, opis, out _);
            Budulec.Dodaj(lista, 8, kafelek);
        }

        Budulec.Dodaj(panel, 12, lista);
        Budulec.Dodaj(panel, 12, Budulec.Tekst(
            "Zwalniamy jedno stanowisko, po akceptacji Pridefen. Pozostałe osoby pracują dalej.",
            "Pridefen.Styl.TekstTrzeci"));

        // wybor is read when confirm is pressed, not when the dialog is built.
        return new DialogPanelu(ZdaniaKontPracowniczych.TytulWyboruOsoby, panel,
            new PrzyciskDialogu(Nie, "Anuluj", "Pridefen.Styl.Przycisk"),
            new PrzyciskDialogu(Tak, "Zwolnij stanowisko", "Pridefen.Styl.PrzyciskNiszczacy",
                () => wybrano(wybor)));
    }

    /// <summary>
    /// Tabliczka edycji jednego dostępu — wszyscy pracownicy firmy z polami wyboru i krótkim
    /// wyjaśnieniem przy każdym, plus odnośnik zapraszania nowego.
    /// </summary>
    public static DialogPanelu EdycjaDostepu(
        StanKontPracowniczych konta, LicencjaFirmy licencja,
        Action zaprosNowego,
        Func<IReadOnlyCollection<int>, Task<bool>> zapisz)
    {
        // Starts with everyone who already has access to this license, so the set always holds the
        // full intended list of holders.
        var zaznaczeni = new HashSet<int>();

        var panel = new StackPanel();

        // Ostrzeżenie o nadmiarze widać od razu po zaznaczeniu.
        var ostrzezenie = new ContentControl { Focusable = false };
        // The whole selected count goes to Nadmiar with no extra one added, because zaznaczeni
        // already includes every holder.
        void OdswiezOstrzezenie()
        {
            var tekst = ZdaniaKontPracowniczych.Nadmiar(licencja, zaznaczeni.Count, konta.StanowiskaWlasciciela(licencja.Id));
            if (tekst is null)
            {
                ostrzezenie.Content = null;
                return;
            }

            var tablica = Budulec.Nadmiar(tekst);
            tablica.Margin = new Thickness(0, 12, 0, 0);
            ostrzezenie.Content = tablica;
        }

        var ludzie = new StackPanel();
        foreach (var pracownik in konta.Pracownicy)
        {
            // Current access decides the initial tick, the set membership and the first
            // description.
            var bylo = pracownik.MaDostep(licencja.Id);
            if (bylo)
            {
                zaznaczeni.Add(pracownik.Id);
            }

            var pole = new CheckBox { IsChecked = bylo };

            var biezacy = pracownik;

            // Wyjaśnienie tekstem, nie samą barwą.
            var kafelek = Budulec.Opcja(pole, pracownik.Nazwa,
                ZdaniaKontPracowniczych.OpisWEdycjiDostepu(pracownik, licencja.Id, bylo), out var opis);

            // Keeps the set, the description text under the name (opis, handed out by Opcja) and
            // the warning in step with each toggle.
            void Zmiana(bool zaznacz)
            {
                if (zaznacz)
                {
                    zaznaczeni.Add(biezacy.Id);
                }
                else
                {
                    zaznaczeni.Remove(biezacy.Id);
                }

                opis.Text = ZdaniaKontPracowniczych.OpisWEdycjiDostepu(biezacy, licencja.Id, zaznacz);
                OdswiezOstrzezenie();
            }

            pole.Checked += (_, _) => Zmiana(true);
            pole.Unchecked += (_, _) => Zmiana(false);

            Budulec.Dodaj(ludzie, 8, kafelek);
        }

        // With no workers a note replaces the list. The invite link below stays available unless
        // the limit is used up.
        if (konta.Pracownicy.Count == 0)
        {
            ludzie.Children.Add(Budulec.Tekst("Nie masz jeszcze kont pracowniczych.", "Pridefen.Styl.TekstTrzeci"));
        }

        panel.Children.Add(ludzie);
        panel.Children.Add(ostrzezenie);
        // Shows a warning at once if the existing holders already trigger one.
        OdswiezOstrzezenie();

        var odnosnik = Budulec.Przycisk("Zaproś nowego pracownika", "Pridefen.Styl.PrzyciskOdnosnik", zaprosNowego);
        odnosnik.Margin = new Thickness(0, 12, 0, 0);
        // Inviting is disabled once LimitWykorzystany is true.
        odnosnik.IsEnabled = !konta.LimitWykorzystany;
        panel.Children.Add(odnosnik);

        // zapisz receives the live set itself, not a copy, so it sees whatever the checkboxes hold
        // when confirm is pressed.
        return new DialogPanelu(ZdaniaKontPracowniczych.TytulEdycjiDostepu(licencja), panel,
            new PrzyciskDialogu(Nie, "Anuluj", "Pridefen.Styl.Przycisk"),
            new PrzyciskDialogu(Tak, "Zapisz", "Pridefen.Styl.PrzyciskGlowny", () => zapisz(zaznaczeni)));
    }
}
