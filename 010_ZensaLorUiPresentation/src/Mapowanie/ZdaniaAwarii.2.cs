using ZensaLor.SDK.Client.Core.Exceptions;

namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>
    /// Zdania, które okno pokazuje przy awarii, gdy odpowiedzi serwera nie ma.
    /// </summary>
    public static class ZdaniaAwarii
    {
        /// <summary>
        /// Shown only for a certificate time error, which a wrong system clock causes; it never
        /// takes an addition.
        /// </summary>
        private const string ZdanieOCzasie =
            "Data lub godzina na tym komputerze jest niepoprawna, dlatego nie da się bezpiecznie połączyć z serwerem licencji. Włącz automatyczne ustawianie czasu w Windows (Ustawienia → Czas i język → Synchronizuj teraz) i spróbuj ponownie.";

        private const string ZdanieOGolnymLacznosci =
            "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem oraz datę i godzinę na tym komputerze, a potem spróbuj ponownie.";

        /// <summary>
        /// Co powiedzieć klientowi, gdy czynności nie udało się dokończyć.
        /// </summary>
        public static string Zdanie(string czynnosc, System.Exception blad)
        {
            if (blad == null)
            {
                throw new System.ArgumentNullException(nameof(blad));
            }

            // Connection failures get their own wording; any other exception falls through to the
            // generic text with czynnosc.
            if (blad is TransportException lacznosc)
            {
                return Lacznosc(lacznosc);
            }
            // czynnosc is pasted in as is, so it must already fit the Polish genitive after
            // "dokończyć".
            return "Nie udało się dokończyć " + czynnosc + ". Spróbuj ponownie, a jeśli to się powtórzy — napisz do nas i dołącz dane ze zgłoszenia.";
        }

        /// <summary>
        /// Co powiedzieć, gdy odpowiedzi serwera nie ma, bo łączności brak.
        /// </summary>
        /// <param name="blad">
        /// Błąd łączności; przy błędzie czasu certyfikatu zdanie mówi o zegarze komputera.
        /// </param>
        /// <param name="dopowiedzenie">
        /// Co dopisać do zdania ogólnego; puste nic nie dopisuje.
        /// </param>
        public static string Lacznosc(TransportException blad, string dopowiedzenie = null)
        {
            // A null blad gives the general connectivity sentence instead of throwing.
            return blad != null && blad.IsCertificateTimeError
                ? ZdanieOCzasie
                : ZDopowiedzeniem(ZdanieOGolnymLacznosci, dopowiedzenie);
        }

        /// <summary>
        /// Jak <see cref="Lacznosc"/>, ale na podstawie kodu błędu.
        /// </summary>
        public static string LacznoscZKodu(string kod, string dopowiedzenie = null)
        {
            // Must match the code checked in ZdaniaDemo.Odmowa; any other or null code gives the
            // general sentence.
            return kod == "TLS_CERT_TIME_INVALID"
                ? ZdanieOCzasie
                : ZDopowiedzeniem(ZdanieOGolnymLacznosci, dopowiedzenie);
        }

        private static string ZDopowiedzeniem(string zdanie, string dopowiedzenie)
        {
            // A blank addition is skipped, so no trailing space is left.
            return string.IsNullOrWhiteSpace(dopowiedzenie)
                ? zdanie
                : zdanie + " " + dopowiedzenie;
        }
    }
}
