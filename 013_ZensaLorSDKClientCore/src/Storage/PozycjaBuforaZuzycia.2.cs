using System;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Pozycja bufora ewidencji zużycia - jeden zapis niedoręczonej do serwera ewidencji.
    /// </summary>
    public sealed class PozycjaBuforaZuzycia
    {
        /// <summary>Wersja formatu pozycji zapisanej w buforze.</summary>
        public const int WersjaBiezaca = 1;

        public long Id { get; set; }
        public string KodFunkcji { get; set; } = string.Empty;
        public int Ilosc { get; set; }

        /// <summary>Klucz idempotencji pozycji - ponowna wysylka tej samej pozycji niesie ten sam klucz.</summary>
        public string KluczIdempotencji { get; set; } = string.Empty;

        /// <summary>Wersja formatu pozycji w buforze - patrz <see cref="WersjaBiezaca"/>.</summary>
        public int WersjaFormatu { get; set; } = WersjaBiezaca;

        public string? Nip { get; set; }
        public string? KluczLicencji { get; set; }
        public DateTime ZapisanoUtc { get; set; }

        /// <summary>Identyfikator klienta (licencjobiorcy) powiazany z pozycja.</summary>
        public int IdKlienta { get; set; }

        /// <summary>Identyfikator operatora, ktory zajmowal pozycje w chwili zapisu do bufora.</summary>
        public string? ZajetePrzez { get; set; }
    }
}
