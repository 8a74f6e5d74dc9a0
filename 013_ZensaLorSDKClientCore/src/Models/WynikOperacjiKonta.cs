/*
 * Reports the outcome of an account operation. The non-generic base holds success, HTTP status,
 * error code, user message and refusal details, and the generic subclass adds the returned data.
 * Because the constructors are internal, results come from Sukces and Odmowa. The internal
 * SzczegolyOdmowyKonta bag carries optional refusal details into the constructor, which copies
 * them onto read-only properties.
 */
using System.Collections.Generic;
using Core = ZensaLor.SDK.Client.Core.Core;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Wynik czynności na koncie: czy serwer ją przyjął, a jeśli nie - dlaczego.
    /// </summary>
    public class WynikOperacjiKonta
    {
        internal WynikOperacjiKonta(
            bool udalo,
            int status,
            string? kodBledu,
            string komunikat,
            string? komunikatSerwera = null,
            SzczegolyOdmowyKonta? szczegoly = null)
        {
            Udalo = udalo;
            Status = status;
            KodBledu = kodBledu;
            Komunikat = komunikat;
            KomunikatSerwera = komunikatSerwera;
            // With no details object every detail is null, and the worker account list falls back
            // to an empty array, so callers never get null from it.
            Pole = szczegoly?.Pole;
            Limit = szczegoly?.Limit;
            Uzyte = szczegoly?.Uzyte;
            PonowZaSekund = szczegoly?.PonowZaSekund;
            PonowZaMinut = szczegoly?.PonowZaMinut;
            IdKontPracownikow = szczegoly?.IdKontPracownikow ?? System.Array.Empty<int>();
        }

        public bool Udalo { get; }

        /// <summary>
        /// Status HTTP odpowiedzi. Zero, gdy do serwera nie doszło wcale.
        /// </summary>
        public int Status { get; }

        /// <summary>
        /// Kod maszynowy odmowy.
        /// </summary>
        public string? KodBledu { get; }

        /// <summary>
        /// Komunikat po polsku dla użytkownika.
        /// </summary>
        public string Komunikat { get; }

        /// <summary>
        /// Co serwer odparł, w jego własnym brzmieniu.
        /// </summary>
        public string? KomunikatSerwera { get; }

        public string? Pole { get; }

        public int? Limit { get; }

        public int? Uzyte { get; }

        public int? PonowZaSekund { get; }

        public int? PonowZaMinut { get; }

        public IReadOnlyList<int> IdKontPracownikow { get; }

        /// <summary>
        /// Nie udało się połączyć z serwerem licencji.
        /// </summary>
        public bool BrakLacznosci => Status == 0 && !Udalo;

        /// <summary>
        /// Performs an ordinal, case-sensitive comparison of the machine code. On a success
        /// KodBledu is null, so the method returns false for any code.
        /// </summary>
        public bool Jest(string kod) => string.Equals(KodBledu, kod, System.StringComparison.Ordinal);

        public override string ToString()
            => Udalo ? $"Udało się ({Status})" : $"Odmowa {Status} {KodBledu ?? "?"}";

        /// <summary>
        /// A success has no error code and an empty user message; its status defaults to 200.
        /// </summary>
        public static WynikOperacjiKonta<T> Sukces<T>(T dane, int status = 200)
            => new(true, status, null, string.Empty, dane);

        /// <summary>
        /// A status of 0 means the server was never reached and gets a fixed connectivity message.
        /// Any other status gets its text from ZdaniaKontaPracownika.Dla, using the code, the
        /// server's wording, the limit and the used count. Only Limit, Uzyte and the account ids
        /// are forwarded as details, so Pole and the retry delays stay null for refusals built
        /// here.
        /// </summary>
        public static WynikOperacjiKonta<T> Odmowa<T>(
            int status,
            string kod,
            string? zdanieSerwera = null,
            int? limit = null,
            int? uzyte = null,
            IReadOnlyList<int>? idKontPracownikow = null,
            T? dane = default)
            => new(
                false,
                status,
                kod,
                status == 0
                    ? "Nie udało się połączyć z serwerem licencji. Sprawdź połączenie z internetem i spróbuj ponownie."
                    : Core.ZdaniaKontaPracownika.Dla(kod, zdanieSerwera, limit, uzyte),
                dane,
                zdanieSerwera,
                new SzczegolyOdmowyKonta { Limit = limit, Uzyte = uzyte, IdKontPracownikow = idKontPracownikow });
    }

    public sealed class WynikOperacjiKonta<T> : WynikOperacjiKonta
    {
        internal WynikOperacjiKonta(
            bool udalo,
            int status,
            string? kodBledu,
            string komunikat,
            T? dane,
            string? komunikatSerwera = null,
            SzczegolyOdmowyKonta? szczegoly = null)
            : base(udalo, status, kodBledu, komunikat, komunikatSerwera, szczegoly)
        {
            Dane = dane;
        }

        public T? Dane { get; }
    }

    /// <summary>
    /// Szczegóły odmowy przekazane przez serwer.
    /// </summary>
    internal sealed class SzczegolyOdmowyKonta
    {
        internal string? Pole { get; set; }

        internal int? Limit { get; set; }

        internal int? Uzyte { get; set; }

        internal int? PonowZaSekund { get; set; }

        internal int? PonowZaMinut { get; set; }

        internal IReadOnlyList<int>? IdKontPracownikow { get; set; }
    }
}
