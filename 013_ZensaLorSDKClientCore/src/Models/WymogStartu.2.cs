using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Decyzja podejmowana przy starcie programu wraz ze stanem licencji
    /// i gotowym komunikatem dla użytkownika.
    /// </summary>
    public sealed class WymogStartu
    {
        /// <summary>
        /// Stan may not be null because Komunikat always reads from it.
        /// </summary>
        public WymogStartu(DecyzjaStartu decyzja, StanLicencji stan)
        {
            Decyzja = decyzja;
            Stan = stan ?? throw new ArgumentNullException(nameof(stan));
        }

        /// <summary>Co program ma zrobić.</summary>
        public DecyzjaStartu Decyzja { get; }

        /// <summary>
        /// Stan licencji na tym komputerze. Zawsze obecny.
        /// </summary>
        public StanLicencji Stan { get; }

        /// <summary>Czy program może pracować.</summary>
        public bool WolnoPracowac => Decyzja == DecyzjaStartu.WolnoPracowac;

        /// <summary>
        /// Gotowy tekst do pokazania użytkownikowi.
        /// </summary>
        public string Komunikat
        {
            get
            {
                // LicencjaZablokowana prefers Powod, which carries the clock-change text; the
                // login case uses fixed wording; every other decision shows Stan.Opis.
                switch (Decyzja)
                {
                    case DecyzjaStartu.WolnoPracowac:           return Stan.Opis;
                    case DecyzjaStartu.TrzebaSieZalogowac:      return "Zaloguj się na konto Pridefen, żeby pracować w programie.";
                    case DecyzjaStartu.TrzebaZalatwicLicencje:  return Stan.Opis;
                    case DecyzjaStartu.LicencjaZablokowana:     return Stan.Powod ?? Stan.Opis;
                    default:                                    return Stan.Opis;
                }
            }
        }

        public override string ToString() => Decyzja.ToString() + ": " + Komunikat;
    }
}
