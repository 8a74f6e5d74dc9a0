/*
 * Immutable record of one workstation seat: licence and device ids, computer name, start time, and
 * the waiting and revoked-access flags.
 */
using System;

namespace ZensaLor.Ui.Presentation.Modele
{
    public sealed class StanowiskoPracownika
    {
        public StanowiskoPracownika(int idLicencji, int idUrzadzenia, string komputer,
            DateTime od, bool czekaNaPridefen, bool tenKomputer,
            DateTime? czekaOd = null, bool odebranyDostep = false)
        {
            // Both trailing parameters are optional, so a seat built without them has no waiting
            // time and keeps its access.
            CzekaOd = czekaOd;
            OdebranyDostep = odebranyDostep;
            IdLicencji = idLicencji;
            IdUrzadzenia = idUrzadzenia;
            // A blank computer name is replaced by a fixed placeholder, so Komputer is never
            // empty.
            Komputer = string.IsNullOrWhiteSpace(komputer) ? "komputer bez nazwy" : komputer.Trim();
            Od = od;
            CzekaNaPridefen = czekaNaPridefen;
            TenKomputer = tenKomputer;
        }

        public int IdLicencji { get; }

        public int IdUrzadzenia { get; }

        public string Komputer { get; }

        public DateTime Od { get; }

        public bool CzekaNaPridefen { get; }

        public bool TenKomputer { get; }

        public DateTime? CzekaOd { get; }

        public bool OdebranyDostep { get; }
    }
}
