/*
 * Immutable description of one program reachable under a licence, with an optional seat assignment
 * and display text derived from that seat.
 */
using ZensaLor.Ui.Presentation.Mapowanie;

namespace ZensaLor.Ui.Presentation.Modele
{
    public sealed class DostepDoProgramu
    {
        public DostepDoProgramu(int idLicencji, string program, StanowiskoPracownika? stanowisko)
        {
            IdLicencji = idLicencji;
            // A null program name is stored as an empty string, so Program is never null.
            Program = program ?? string.Empty;
            Stanowisko = stanowisko;
        }

        public int IdLicencji { get; }

        public string Program { get; }

        public StanowiskoPracownika? Stanowisko { get; }

        public string OpisStanowiska => ZdaniaKontPracowniczych.OpisStanowiskaNaLiscie(Stanowisko);

        /// <summary>
        /// True when no seat is assigned, which is also the case OpisStanowiska receives as a null
        /// argument.
        /// </summary>
        public bool BezStanowiska => Stanowisko == null;
    }
}
