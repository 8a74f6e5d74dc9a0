using System;


namespace ZensaLor.SDK.Client.Core.Storage

{

    /// <summary>

    /// Pozycja bufora zdarzeń zużycia (store-and-forward).

    /// KluczIdempotencji pozwala rozpoznać ponowne wysłanie tego samego

    /// zdarzenia.

    /// </summary>

    public sealed class PozycjaBuforaZuzycia

    {

        // Bieżąca wersja formatu pozycji.

        public const int WersjaBiezaca = 1;


        public long Id { get; set; }

        public int Ilosc { get; set; }

        public string Nip { get; set; }

        public string KluczLicencji { get; set; }

        /// <summary>
        /// Empty rather than null by default, so the key is a string even when never set.
        /// </summary>
        public string KluczIdempotencji { get; set; } = string.Empty;

        /// <summary>
        /// A new instance carries WersjaBiezaca unless another value is assigned.
        /// </summary>
        public int WersjaFormatu { get; set; } = WersjaBiezaca;

        public DateTime ZapisanoUtc { get; set; }


        public int IdKlienta { get; set; }

        public string ZajetePrzez { get; set; }


        public string KodFunkcji { get; set; } = string.Empty;

    }
}
