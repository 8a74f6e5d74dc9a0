using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ZensaLor.SDK.Client.Core.Api;
using ZensaLor.SDK.Client.Core.Core;
using ZensaLor.SDK.Client.Core.Models;
using ZensaLor.SDK.Client.Core.Security;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Wszystko, czego potrzebuje panel konta - wstrzykiwane, żeby
    /// dało się go sprawdzić bez sieci.
    /// </summary>
    public sealed class UslugiKontaFirmy
    {
        private readonly Func<string> _odcisk;
        private readonly string _nazwaKomputera;
        private readonly Func<bool> _serwerTerminali;

        public UslugiKontaFirmy(
            ILicenseSession sesja,
            IKontaPracowniczeApi konta,
            IMojeKontoApi mojeKonto,
            ILicencjeKonta licencje,
            IUrzadzeniaApi urzadzenia = null,
            Func<string> odcisk = null,
            string nazwaKomputera = null,
            Func<bool> serwerTerminali = null
        )
        {
            Sesja = sesja ?? throw new ArgumentNullException(nameof(sesja));
            Konta = konta ?? throw new ArgumentNullException(nameof(konta));
            MojeKonto = mojeKonto ?? throw new ArgumentNullException(nameof(mojeKonto));
            Licencje = licencje ?? throw new ArgumentNullException(nameof(licencje));
            // Devices and the injected functions are optional. The four services above are
            // required.
            Urzadzenia = urzadzenia;
            _odcisk = odcisk;
            _nazwaKomputera = nazwaKomputera;
            _serwerTerminali = serwerTerminali;
        }

        /// <summary>
        /// Usługi konta i licencji nad tym samym klientem HTTP i sesją, co reszta okna.
        /// </summary>
        public static UslugiKontaFirmy ZKlientaHttp(
            HttpClient http,
            ILicenseSession sesja,
            ILicenseClient klient,
            string nip = null
        )
        {
            if (http == null)
            {
                throw new ArgumentNullException(nameof(http));
            }
            // CustomerApiService is used twice, as the licence source and as the devices API, in
            // two instances over the same HttpClient.
            return new UslugiKontaFirmy(
                sesja,
                new KontaPracowniczeApiService(http),
                new MojeKontoApiService(http),
                new LicencjeKontaZApi(new CustomerApiService(http), sesja, klient, nip),
                new CustomerApiService(http)
            );
        }

        /// <summary>
        /// <see cref="ZKlientaHttp"/> z tego, co udostępnia
        /// <see cref="LicencjonowaniePridefen"/>, razem z aktywacją z konta;
        /// <c>null</c>, gdy fasada nie ma klienta, sesji albo klienta licencji.
        /// </summary>
        public static UslugiKontaFirmy ZFasady(LicencjonowaniePridefen fasada)
        {
            // Any missing piece gives null rather than an exception, so callers must handle null.
            HttpClient http = fasada?.KlientHttpKonta;
            ILicenseSession sesja = fasada?.Sesja;
            ILicenseClient klient = fasada?.Klient;
            if (http == null || sesja == null || klient == null)
            {
                return null;
            }
            var uslugi = ZKlientaHttp(http, sesja, klient, fasada.NipPodmiotu);
            // Only this path sets AktywacjaZKonta. Services from ZKlientaHttp leave it null.
            uslugi.AktywacjaZKonta = fasada.AktywujZKontaAsync;
            return uslugi;
        }

        public ILicenseSession Sesja { get; }
        public IKontaPracowniczeApi Konta { get; }
        public IMojeKontoApi MojeKonto { get; }
        public ILicencjeKonta Licencje { get; }

        /// <summary>Aktywacja komputera z konta - przypisywana, gdy usługi powstają
        /// z fasady.</summary>
        public Func<int, CancellationToken, Task<WynikOperacjiKonta<ActivationResult>>> AktywacjaZKonta { get; set; }
        public IUrzadzeniaApi Urzadzenia { get; }

        /// <summary>
        /// Nazwa komputera do aktywacji - podana w konstruktorze, a bez niej nazwa
        /// z systemu.
        /// </summary>
        public string NazwaKomputera
        {
            get
            {
                // A blank configured name falls back to the system name; otherwise it is trimmed.
                return string.IsNullOrWhiteSpace(_nazwaKomputera)
                    ? Environment.MachineName
                    : _nazwaKomputera.Trim();
            }
        }

        /// <summary>
        /// Czy to sesja serwera terminali - z wstrzykniętej funkcji w testach, poza
        /// nimi z <c>SESSIONNAME</c>.
        /// </summary>
        public bool SerwerTerminali
        {
            get
            {
                if (_serwerTerminali != null)
                {
                    return _serwerTerminali();
                }
                // Windows sets SESSIONNAME to values like "RDP-Tcp#0" in remote sessions and
                // "Console" locally. A missing variable gives false.
                string sesja = Environment.GetEnvironmentVariable("SESSIONNAME");
                return sesja != null
                    && sesja.StartsWith("RDP-", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Odcisk sprzętu tego komputera.
        /// </summary>
        public string Odcisk()
        {
            // An injected function replaces reading the hardware.
            return _odcisk != null ? _odcisk() : HardwareFingerprint.GetFingerprintHash();
        }

        public Task<string> TokenAsync(CancellationToken anulowanie = default)
        {
            return Sesja.GetAccessTokenAsync(anulowanie);
        }

        public async Task<bool> CzyKontoPracownikaAsync(CancellationToken anulowanie = default)
        {
            // When not signed in, returns false without asking for a token.
            if (!Sesja.IsSignedIn)
            {
                return false;
            }
            return TokenKonta.JestKontemPracownika(await TokenAsync(anulowanie).ConfigureAwait(true));
        }
    }
}
