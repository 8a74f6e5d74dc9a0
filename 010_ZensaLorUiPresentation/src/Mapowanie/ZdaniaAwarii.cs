using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Zdania o awariach dla klienta: z jednego błędu wychodzi jedno zrozumiałe zdanie.
    /// </summary>
    public static class ZdaniaAwarii
    {
        /// <summary>
        /// Zdanie o awarii dowolnej czynności (zakup, przedłużenie, zgłoszenie modułu).
        /// "Czynność" to krótkie wyrażenie dopełniające "dokończyć", np. "zakupu".
        /// </summary>
        public static string Zdanie(string czynnosc, System.Exception blad)
        {
            // A missing exception is a caller error and throws instead of producing a sentence.
            if (blad == null)
            {
                throw new System.ArgumentNullException(nameof(blad));
            }

            // Transport failures get the shared connection sentence, and czynnosc is not used in
            // that case.
            if (blad is TransportException takLubNie)
            {
                return Lacznosc(takLubNie);
            }

            return "Nie udało się dokończyć " + czynnosc + ". Spróbuj ponownie, a jeśli to się powtórzy - napisz do nas i dołącz dane ze zgłoszenia.";
        }

        /// <summary>Zdanie o braku połączenia z serwerem - jedno na cały program.</summary>
        public static string Lacznosc(TransportException blad, string dopowiedzenie = null)
        {
            // A null exception gives the general connection sentence. In the certificate-time
            // branch, dopowiedzenie is never appended.
            if (blad == null || !blad.IsCertificateTimeError)
            {
                return ZDopowiedzeniem(
                    "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem oraz datę i godzinę na tym komputerze,"
                    + " a potem spróbuj ponownie.",
                    dopowiedzenie);
            }

            return "Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się bezpiecznie połączyć z serwerem licencji. Włącz automatyczne ustawianie czasu w Windows (Ustawienia → Czas i język → Synchronizuj teraz) i spróbuj ponownie.";
        }

        /// <summary>
        /// Zdanie o braku połączenia na podstawie samego kodu błędu, gdy nie ma pod ręką wyjątku transportu.
        /// </summary>
        public static string LacznoscZKodu(string kod, string dopowiedzenie = null)
        {
            // Exact, case-sensitive match on the code. Both sentences here must stay word for word
            // the same as in Lacznosc, so the program says the same thing wherever the failure is
            // reported.
            if (kod == "TLS_CERT_TIME_INVALID")
            {
                return "Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się bezpiecznie połączyć z serwerem licencji. Włącz automatyczne ustawianie czasu w Windows (Ustawienia → Czas i język → Synchronizuj teraz) i spróbuj ponownie.";
            }

            return ZDopowiedzeniem(
                "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem oraz datę i godzinę na tym komputerze,"
                + " a potem spróbuj ponownie.",
                dopowiedzenie);
        }

        private static string ZDopowiedzeniem(string zdanie, string dopowiedzenie)
        {
            // A blank addition is ignored; otherwise it is joined with a single space.
            return string.IsNullOrWhiteSpace(dopowiedzenie) ? zdanie : zdanie + " " + dopowiedzenie;
        }
    }
}
