using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>Jedna licencja firmowa na karcie "Licencje firmy" konta pracownika.</summary>
    public sealed class KartaLicencjiPracownika
    {
        /// <summary>
        /// The license is stored without a null check, and every display property reads it. The two
        /// flags come from the caller, and MoznaAktywowac relies on them being accurate.
        /// </summary>
        public KartaLicencjiPracownika(LicencjaFirmy licencja, bool tegoProgramu, bool aktywowanaTutaj)
        {
            Licencja = licencja;
            TegoProgramu = tegoProgramu;
            AktywowanaTutaj = aktywowanaTutaj;
        }

        /// <summary>Licencja tak, jak ją podał serwer.</summary>
        public LicencjaFirmy Licencja { get; }

        /// <summary>Czy to licencja tego programu.</summary>
        public bool TegoProgramu { get; }

        /// <summary>Czy ta licencja jest tą, która aktywuje <i>to</i> urządzenie.</summary>
        public bool AktywowanaTutaj { get; }

        /// <summary>Nazwa programu i poziom licencji.</summary>
        public string Tytul => Licencja.NazwaZPoziomem;

        /// <summary>Czym to jest dla pracownika, zależnie od tego, czy to jego program i czy tu zaaktywowana.</summary>
        public string Opis => ZensaLor.Ui.Presentation.Mapowanie.ZdaniaKontPracowniczych.OpisLicencjiPracownika(Licencja, TegoProgramu, AktywowanaTutaj);

        /// <summary>Czynna licencja jest zdrowa, nieczynna chce reakcji.</summary>
        public StanPanelu Stan => Licencja.Czynna ? StanPanelu.Aktywna : StanPanelu.Zablokowana;

        /// <summary>Ten sam podział, ale po polsku dla nagłówka wiersza.</summary>
        public string EtykietaStanu => Licencja.Czynna ? "Aktywna" : "Nieczynna";

        /// <summary>
        /// Czy przycisk "Aktywuj tu" ma się włączyć.
        /// </summary>
        /// <remarks>
        /// Aktywować da się tylko czynną licencję tego programu, której to urządzenie jeszcze nie używa.
        /// </remarks>
        public bool MoznaAktywowac => TegoProgramu && Licencja.Czynna && !AktywowanaTutaj;
    }
}
