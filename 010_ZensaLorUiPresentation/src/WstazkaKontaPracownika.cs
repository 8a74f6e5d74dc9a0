/*
 * Immutable description of a header page shown to an employee whose account or activation does not
 * let them work: a code, a panel state, a title and a body. Dla handles three account-level codes
 * and returns null for anything else. ProgramuPracownika tries Dla first, then maps activation
 * codes, and falls back to a generic warning for any other non-blank code. Titles, and some of the
 * texts, come from ZdaniaKontaPracownika; the rest are put together here from the optional company
 * name, license name and seat counts.
 */
using System;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Co pracownik widzi na stronie nagłówka, gdy jego konto nie daje mu dostępu
    /// (<see cref="ZdaniaKontaPracownika"/>): wprost co się stało i do kogo ma się
    /// zwrócić.
    /// </summary>
    public sealed class WstazkaKontaPracownika
    {
        /// <summary>
        /// Null title and body become empty strings; the code is kept exactly as given.
        /// </summary>
        public WstazkaKontaPracownika(string kod, StanPanelu stan, string tytul, string tresc)
        {
            Kod = kod;
            Stan = stan;
            Tytul = tytul ?? string.Empty;
            Tresc = tresc ?? string.Empty;
        }

        public string Kod { get; }
        public StanPanelu Stan { get; }
        public string Tytul { get; }
        public string Tresc { get; }

        /// <summary>
        /// Kody, podczas których pracownik nie używa programu - wtedy ta strona zastępuje
        /// zwykły podgląd licencji.
        /// </summary>
        public static bool Dotyczy(string kod)
        {
            // These are exactly the codes that Dla handles, so Dotyczy(kod) is true exactly when
            // Dla(kod) returns a page; the comparison is case-sensitive.
            return kod == "SUBACCOUNT_SUSPENDED"
                || kod == "SUBACCOUNT_REVOKED"
                || kod == "SEAT_KEY_INACTIVE";
        }

        /// <summary>
        /// Nagłówek dla kodów odrzucających konto - każdy kod ma własne słowa (zob.
        /// ZdaniaKontaPracownika). Dla innych kodów <c>null</c>.
        /// </summary>
        public static WstazkaKontaPracownika Dla(string kod, string nazwaFirmy = null)
        {
            switch (kod)
            {
                case "SUBACCOUNT_SUSPENDED":
                    // The company name gets a leading space only when it is given: "X" yields
                    // "konta firmy X o przywrócenie", and no name yields "konta firmy o
                    // przywrócenie".
                    string nazwa = string.IsNullOrWhiteSpace(nazwaFirmy)
                        ? string.Empty
                        : " " + nazwaFirmy.Trim();
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Zablokowana,
                        ZdaniaKontaPracownika.Tytul(kod),
                        $"Konto i Twoje stanowisko zostały, ale do czasu przywrócenia dostępu " +
                        $"nie zalogujesz się, a program na tym komputerze nie działa. " +
                        $"Zapytaj właściciela konta firmy{nazwa} o przywrócenie. Potem zaloguj się ponownie, bez ponownej aktywacji."
                    );

                case "SUBACCOUNT_REVOKED":
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Zablokowana,
                        ZdaniaKontaPracownika.Tytul(kod),
                        "Skontaktuj się z właścicielem konta firmy. " +
                        "Program na tym komputerze nie działa, dopóki nie zalogujesz się czynnym kontem "
                        + "albo ktoś nie aktywuje komputera kluczem licencji."
                    );

                // Unlike the two codes above, an inactive seat key gives a warning state rather
                // than Zablokowana.
                case "SEAT_KEY_INACTIVE":
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Ostrzezenie,
                        ZdaniaKontaPracownika.Tytul(kod),
                        ZdaniaKontaPracownika.Opis(kod)
                    );

                default:
                    return null;
            }
        }

        /// <summary>
        /// Nagłówek dla kodów zatrzymujących pracę pracownika - najpierw wspólne kody
        /// konta (<see cref="Dla"/>), potem kody aktywacji na licencji.
        /// </summary>
        public static WstazkaKontaPracownika ProgramuPracownika(
            string kod,
            string komunikat,
            string nazwaLicencji = null,
            int? stanowiskaLicencji = null,
            int? limitPracownika = null,
            string nazwaFirmy = null
        )
        {
            // A blank code returns null. Any other code always gets a page here, because the final
            // default case builds one.
            if (string.IsNullOrWhiteSpace(kod))
            {
                return null;
            }
            WstazkaKontaPracownika wspolna = Dla(kod, nazwaFirmy);
            if (wspolna != null)
            {
                return wspolna;
            }

            switch (kod)
            {
                case "DEVICE_LIMIT_EXCEEDED":
                    // The count is used only when seats are known and positive; for example, 3
                    // gives a sentence with the form chosen among "stanowisko", "stanowiska" and
                    // "stanowisk". Null or 0 falls back to the standard description.
                    string opisLimitu = stanowiskaLicencji is int n and > 0
                        ? $"Licencja ma {OdmianaPolska.Ile(n, "stanowisko", "stanowiska", "stanowisk")} i wszystkie pracują. Poproś właściciela konta firmy o zwolnienie jednego z nich."
                        : ZdaniaKontaPracownika.Opis(kod);
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Ostrzezenie,
                        ZdaniaKontaPracownika.Tytul(kod),
                        opisLimitu
                    );

                case "EMPLOYEE_SEAT_LIMIT":
                    // Compared by exact equality with one fixed sentence. That message alone
                    // becomes a warning with its own title and the message itself as the body;
                    // every other message gives a blocked page whose text is built from
                    // limitPracownika.
                    if (komunikat == "Masz jeszcze stanowisko na tej licencji, które czeka na zwolnienie przez Pridefen. Spróbuj ponownie po jego zwolnieniu.")
                    {
                        return new WstazkaKontaPracownika(
                            kod,
                            StanPanelu.Ostrzezenie,
                            "Twoje poprzednie stanowisko czeka na zwolnienie przez Pridefen",
                            komunikat
                        );
                    }
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Zablokowana,
                        ZdaniaKontaPracownika.Tytul(kod),
                        ZdaniaKontaPracownika.Dla(kod, null, limitPracownika, null)
                    );

                case "NIP_NOT_ASSIGNED":
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Zablokowana,
                        ZdaniaKontaPracownika.Tytul(kod),
                        "Program pracuje na bazie firmy, której nie ma na licencji. "
                        + "Poproś właściciela konta firmy o dopisanie jej. Pracownik nie dopisuje firm do licencji."
                    );

                case "LICENSE_NOT_FOUND":
                    // The title names the license when its name is given; otherwise it uses the
                    // standard title for the code.
                    string nazwa = string.IsNullOrWhiteSpace(nazwaLicencji)
                        ? ZdaniaKontaPracownika.Tytul(kod)
                        : $"Licencja {nazwaLicencji.Trim()} nie jest już dostępna dla Twojego konta";
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Ostrzezenie,
                        nazwa,
                        "Właściciel konta firmy odpiął ją albo Twoje stanowisko zostało zwolnione. Program na tym komputerze nie działa. Jeśli to pomyłka, skontaktuj się z właścicielem konta firmy."
                    );

                default:
                    // Any other code: the server's message is shown when it is non-blank, and
                    // otherwise the text from ZdaniaKontaPracownika for that code.
                    return new WstazkaKontaPracownika(
                        kod,
                        StanPanelu.Ostrzezenie,
                        "Nie udało się aktywować tego komputera",
                        string.IsNullOrWhiteSpace(komunikat)
                            ? ZdaniaKontaPracownika.Dla(kod, null)
                            : komunikat
                    );
            }
        }
    }
}
