using Priretia.MigrationAssistant.Core.Parameters;

namespace Priretia.MigrationAssistant.Tasks.Kontrahenci
{
    /// <summary>
    /// Parametry zadania normalizacji adresów. Obie poprawki są domyślnie włączone; co najmniej
    /// jedna musi zostać wybrana.
    /// </summary>
    public sealed class NormalizujAdresyParams : ITaskParameters
    {
        /// <summary>
        /// Both fixes are on by default. Waliduj rejects the case where both are turned off.
        /// </summary>
        [Param("Popraw format kodu pocztowego", Podpowiedz = "pięciocyfrowy kod dostaje myślnik: 00-000", Kolejnosc = 10)]
        public bool PoprawKodPocztowy { get; set; } = true;

        [Param("Przytnij nadmiarowe spacje w ulicy i miejscowości", Kolejnosc = 20)]
        public bool PrzytnijSpacje { get; set; } = true;

        public ValidationResult Waliduj()
            => PoprawKodPocztowy || PrzytnijSpacje
                ? ValidationResult.Ok
                : ValidationResult.Blad("Wskaż co najmniej jedną poprawkę do wykonania.");
    }
}
