namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Jedno miejsce ze zdaniami rejestracji i resetu hasła. Trzymamy je poza ViewModelem,
    /// żeby dało się przeczytać i poprawić bez czytania obsługi HTTP - zasada UX-u: klient
    /// nie dostaje kodu błędu, tylko konsekwencję i kolejny krok.
    /// </summary>
    public static class ZdaniaKonta
    {
        /// <summary>Ile znaków ma mieć hasło co najmniej.</summary>
        public const int MinimalnaDlugoscHasla = 12;

        /// <summary>Na ile cyfr jest kod z maila.</summary>
        public const int DlugoscKodu = 8;

        /// <summary>
        /// Zdanie po odmowie rejestracji. <paramref name="kod"/> to kod błędu odpowiedzi.
        ///
        /// Klient dostaje konsekwencję i kolejny krok, nigdy kodu błędu.
        /// </summary>
        public static string OdmowaRejestracji(string kod)
        {
            // Codes are matched exactly and are case-sensitive. Null or any unknown code falls to
            // the default sentence.
            switch (kod)
            {
                case "PASSWORD_TOO_SHORT":
                    // The length comes from the constant, so the text and the check in
                    // PodpowiedzHasla always agree.
                    return $"Hasło musi mieć co najmniej {MinimalnaDlugoscHasla} znaków. Nie musi być skomplikowane - dłuższe zdanie, które zapamiętasz, jest bezpieczniejsze niż krótkie z gwiazdkami.";
                case "EMAIL_EXISTS":
                    return "Na ten adres jest już konto. Wróć i zaloguj się, a jeśli nie pamiętasz hasła - ustaw nowe.";
                case "EMAIL_EXISTS_UNVERIFIED":
                    return "Konto na ten adres już istnieje, ale adres nie został potwierdzony. Wysłaliśmy nowy kod - wpisz go na następnym ekranie.";
                case "MAX_RESENDS_REACHED":
                    return "Wysłaliśmy już kilka kodów na ten adres i na razie nie wyślemy kolejnego. Sprawdź skrzynkę razem z folderem ze spamem, a jeśli nic nie przyszło - napisz na pomoc@wsparcie.example.";
                case "RATE_LIMIT_EXCEEDED":
                    return "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.";
                case "TRANSPORT_ERROR":
                case "TLS_CERT_TIME_INVALID":
                    // Connection failures share one wording across registration, confirmation and
                    // reset.
                    return ZdaniaAwarii.LacznoscZKodu(kod);
                default:
                    return "Nie udało się założyć konta. Sprawdź dane i spróbuj ponownie - jeśli to się powtórzy, napisz na pomoc@wsparcie.example.";
            }
        }

        /// <summary>
        /// Zdanie po odmowie potwierdzenia adresu e-mail. Osobna mapa, bo <c>INVALID_CODE</c>
        /// znaczy tu co innego niż przy rejestracji: zły albo nieaktualny kod.
        /// Klient dostaje konsekwencję i kolejny krok, nie kod błędu.
        /// </summary>
        public static string OdmowaPotwierdzenia(string kod)
        {
            switch (kod)
            {
                case "INVALID_CODE":
                    // The digit count comes from DlugoscKodu, so changing the code length updates
                    // this text too.
                    return "Ten kod nie pasuje. Sprawdź, czy przepisałeś wszystkie " + DlugoscKodu + " cyfr z najnowszej wiadomości - starsze kody przestają działać, gdy wyślemy nowy.";
                case "CODE_EXPIRED":
                    return "Kod stracił ważność - żyje godzinę od wysłania. Poproś o nowy przyciskiem poniżej.";
                case "MAX_RESENDS_REACHED":
                    return "Na razie nie wyślemy kolejnego kodu na ten adres. Sprawdź skrzynkę razem z folderem ze spamem, a jeśli nic nie przyszło - napisz na pomoc@wsparcie.example.";
                case "RATE_LIMIT_EXCEEDED":
                    return "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.";
                case "EMAIL_REQUIRED":
                case "CODE_REQUIRED":
                    // Both missing-field codes get one sentence, since the customer fixes them on
                    // the same screen.
                    return "Uzupełnij adres i kod z wiadomości.";
                case "TRANSPORT_ERROR":
                case "TLS_CERT_TIME_INVALID":
                    return ZdaniaAwarii.LacznoscZKodu(kod);
                default:
                    return "Nie udało się potwierdzić adresu. Poproś o nowy kod, a jeśli to się powtórzy - napisz na pomoc@wsparcie.example.";
            }
        }

        /// <summary>
        /// Zdanie po wysłaniu kodu do resetu hasła. Nie zdradza, czy na adres jest konto.
        /// </summary>
        public static string KodWyslany(string adres)
        {
            // The sentence is the same whether or not the account exists. The address is inserted
            // as given, and null gives an empty gap.
            return "Jeśli na adres " + adres + " jest konto, wysłaliśmy na niego kod. Wpisz go poniżej razem z nowym hasłem - kod jest ważny godzinę.";
        }

        /// <summary>
        /// Zdanie po odmowie resetu hasła. <paramref name="kod"/> to kod błędu odpowiedzi.
        /// </summary>
        public static string OdmowaResetu(string kod)
        {
            switch (kod)
            {
                // Code and token names, both wrong and expired, lead to one step: request a new
                // code.
                case "INVALID_CODE":
                case "INVALID_TOKEN":
                case "CODE_EXPIRED":
                case "TOKEN_EXPIRED":
                    return "Kod nie pasuje albo stracił ważność - żyje godzinę od wysłania. Poproś o nowy i wpisz go razem z nowym hasłem.";
                case "PASSWORD_TOO_SHORT":
                    return "Nowe hasło musi mieć co najmniej " + MinimalnaDlugoscHasla + " znaków.";
                case "RATE_LIMIT_EXCEEDED":
                    return "Za dużo prób w krótkim czasie. Odczekaj kilka minut i spróbuj ponownie.";
                case "TRANSPORT_ERROR":
                case "TLS_CERT_TIME_INVALID":
                    return ZdaniaAwarii.LacznoscZKodu(kod);
                default:
                    return "Nie udało się ustawić nowego hasła. Poproś o nowy kod, a jeśli to się powtórzy - napisz na pomoc@wsparcie.example.";
            }
        }

        /// <summary>Podpowiedź pod polem nowego hasła: co zmienić, zanim wyślemy.</summary>
        public static string PodpowiedzHasla(string haslo)
        {
            // Nothing to hint before the customer starts typing.
            if (string.IsNullOrEmpty(haslo)) return null;

            // Length counts UTF-16 units, so a character outside the basic plane counts as two. A
            // 9-character password leaves 3 missing.
            var brakuje = MinimalnaDlugoscHasla - haslo.Length;
            // From 12 characters up there is no hint.
            if (brakuje <= 0) return null;

            return "Jeszcze " + OdmianaPolska.Ile(brakuje, "znak", "znaki", "znaków")
                   + " - hasło musi mieć co najmniej " + MinimalnaDlugoscHasla + ".";
        }
    }
}
