namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Co host robi po sprawdzeniu licencji przy starcie.
    /// </summary>
    public sealed class WymogStartu
    {
        public WymogStartu(DecyzjaStartu decyzja, StanLicencji stan)
        {
            Decyzja = decyzja;
            // A null state throws here, so Komunikat can read Stan without checks.
            Stan = stan ?? throw new System.ArgumentNullException(nameof(stan));
        }

        public DecyzjaStartu Decyzja { get; }

        /// <summary>
        /// Co sprawdzono - treść gotowa do pokazania.
        /// </summary>
        public StanLicencji Stan { get; }

        /// <summary>
        /// Only this decision allows work. In Komunikat the login prompt ignores Stan, a block
        /// prefers Stan.Powod, and every other value, including unknown ones, falls back to
        /// Stan.Opis.
        /// </summary>
        public bool WolnoPracowac => Decyzja == DecyzjaStartu.WolnoPracowac;

        /// <summary>
        /// Co pokazać użytkownikowi.
        /// </summary>
        public string Komunikat => Decyzja switch
        {
            DecyzjaStartu.WolnoPracowac => Stan.Opis,
            DecyzjaStartu.TrzebaSieZalogowac =>
                "Zaloguj się na konto Pridefen, żeby pracować w programie.",
            DecyzjaStartu.TrzebaZalatwicLicencje => Stan.Opis,
            DecyzjaStartu.LicencjaZablokowana => Stan.Powod ?? Stan.Opis,
            _ => Stan.Opis,
        };

        public override string ToString() => Decyzja + ": " + Komunikat;
    }
}
