using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>
    /// Dane aktywacji licencji z konta.
    /// </summary>
    public sealed class AktywacjaZKonta
    {
        public int IdLicencji { get; set; }
        public string? Nip { get; set; }
        public string? NazwaBazy { get; set; }
        public string? ProgramInsert { get; set; }
    }

    /// <summary>
    /// Lista kont pracowniczych i wykorzystanie puli stanowisk właściciela.
    /// </summary>
    public sealed class ListaKontPracowniczych
    {
        /// <summary>
        /// Maps the "subaccounts" array. The initializer keeps the list non-null when the key is
        /// absent from the JSON.
        /// </summary>
        [JsonProperty("subaccounts")]
        public System.Collections.Generic.List<KontoPracownicze> Konta { get; set; }
            = new System.Collections.Generic.List<KontoPracownicze>();

        [JsonProperty("limit")]
        public int Limit { get; set; }

        /// <summary>
        /// LimitWykorzystany compares this with Limit, so a Limit of 0 reads as used up even when
        /// Uzyte is 0.
        /// </summary>
        [JsonProperty("used")]
        public int Uzyte { get; set; }

        /// <summary>
        /// Czy pula kont właściciela jest już w pełni wykorzystana (Uzyte ≥ Limit)?
        /// </summary>
        [JsonIgnore]
        public bool LimitWykorzystany => Uzyte >= Limit;
    }

    /// <summary>
    /// Konto pracownicze właściciela licencji.
    /// </summary>
    public sealed class KontoPracownicze
    {
        /// <summary>Status: konto czynne (po przyjęciu zaproszenia).</summary>
        public const string StatusCzynne = "active";

        /// <summary>Status: konto oczekujące na przyjęcie zaproszenia.</summary>
        public const string StatusZaproszone = "invited";

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        [JsonProperty("firstName")]
        public string? Imie { get; set; }

        [JsonProperty("lastName")]
        public string? Nazwisko { get; set; }

        /// <summary>
        /// Defaults to the invited status, so an account that arrives without a status is never
        /// treated as active.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = StatusZaproszone;

        /// <summary>
        /// Termin ważności niezaakceptowanego zaproszenia; null dla aktywnego konta.
        /// </summary>
        [JsonProperty("invitationExpiresAt")]
        public DateTime? ZaproszenieWazneDo { get; set; }

        /// <summary>
        /// Czy właściciel wstrzymał dostęp konta do swoich licencji.
        /// </summary>
        [JsonProperty("accessSuspended")]
        public bool DostepWstrzymany { get; set; }

        /// <summary>
        /// Kiedy właściciel wstrzymał dostęp; null, gdy dostęp działa.
        /// </summary>
        [JsonProperty("accessSuspendedAt")]
        public DateTime? DostepWstrzymanyOd { get; set; }

        /// <summary>
        /// Compared ignoring case, so "Active" also counts. A null Status is never active.
        /// </summary>
        [JsonIgnore]
        public bool Czynne =>
            string.Equals(Status, StatusCzynne, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Any inactive account with an expiry date counts as invited. The date itself is not
        /// compared with the current time here.
        /// </summary>
        [JsonIgnore]
        public bool Zaproszone => !Czynne && ZaproszenieWazneDo.HasValue;

        /// <summary>
        /// An inactive account without an expiry date counts as expired. For any inactive account
        /// exactly one of Zaproszone and ZaproszenieWygaslo holds, and for an active account
        /// neither does.
        /// </summary>
        [JsonIgnore]
        public bool ZaproszenieWygaslo => !Czynne && !ZaproszenieWazneDo.HasValue;

        /// <summary>Nazwa do pokazania: imię i nazwisko, a gdy brak — adres e-mail.</summary>
        [JsonIgnore]
        public string Nazwa
        {
            get
            {
                // Missing parts become empty strings, and the trim below removes the joining
                // space. With only a last name there is no leading space, and with neither name
                // Email is shown.
                string imie = (Imie ?? string.Empty) + " " + (Nazwisko ?? string.Empty);
                imie = imie.Trim();
                return imie.Length > 0 ? imie : Email;
            }
        }

        /// <summary>
        /// Licencje, do których konto ma dostęp.
        /// </summary>
        [JsonProperty("licenses")]
        public System.Collections.Generic.List<LicencjaKontaPracowniczego> Licencje { get; set; }
            = new System.Collections.Generic.List<LicencjaKontaPracowniczego>();

        /// <summary>
        /// Stanowiska zajęte przez konto na licencjach właściciela.
        /// </summary>
        [JsonProperty("seats")]
        public System.Collections.Generic.List<StanowiskoKontaPracowniczego> Stanowiska { get; set; }
            = new System.Collections.Generic.List<StanowiskoKontaPracowniczego>();
    }

    /// <summary>
    /// Licencja przypisana do konta pracowniczego.
    /// </summary>
    public sealed class LicencjaKontaPracowniczego
    {
        [JsonProperty("licenseId")]
        public int IdLicencji { get; set; }

        [JsonProperty("productName")]
        public string NazwaProduktu { get; set; } = string.Empty;
    }

    /// <summary>
    /// Stanowisko zajęte przez konto pracownicze na licencji właściciela.
    /// </summary>
    public sealed class StanowiskoKontaPracowniczego
    {
        /// <summary>
        /// Id urządzenia, którym zwalnia się stanowisko.
        /// </summary>
        [JsonProperty("deviceId")]
        public int IdUrzadzenia { get; set; }

        /// <summary>
        /// Nazwa komputera, z którego pochodzi stanowisko.
        /// </summary>
        [JsonProperty("hostname")]
        public string? NazwaKomputera { get; set; }

        /// <summary>
        /// Licencja, na której stanowisko zajmuje pracownik.
        /// </summary>
        [JsonProperty("licenseId")]
        public int IdLicencji { get; set; }

        /// <summary>
        /// Kiedy stanowisko zostało aktywowane.
        /// </summary>
        [JsonProperty("activatedAt")]
        public DateTime AktywowanoOd { get; set; }

        /// <summary>
        /// Flaga zwolnienia czekającego na decyzję, przychodząca jako wartość logiczna, liczba albo tablica.
        /// </summary>
        [JsonProperty("releasePending")]
        [JsonConverter(typeof(FlagaLubLiczbaConverter))]
        public int? ZwolnienieCzekaLiczba { get; set; }

        /// <summary>
        /// Czy zwolnienie stanowiska czeka na decyzję.
        /// </summary>
        [JsonIgnore]
        public bool ZwolnienieCzeka => (ZwolnienieCzekaLiczba ?? 0) > 0;

        /// <summary>
        /// Id prośby o zwolnienie stanowiska, gdy zwolnienie czeka.
        /// </summary>
        [JsonProperty("releaseRequestId")]
        public long? IdProsbyZwolnienia { get; set; }

        /// <summary>
        /// Kiedy zgłoszono prośbę o zwolnienie stanowiska.
        /// </summary>
        [JsonProperty("releaseRequestedAt")]
        public DateTime? ZwolnienieZgloszone { get; set; }

        /// <summary>
        /// Czy dostęp do stanowiska został odebrany.
        /// </summary>
        [JsonProperty("accessRevoked")]
        public bool DostepOdebrany { get; set; }
    }

    /// <summary>
    /// Wynik zwolnienia stanowiska pracownika — wykonanego albo oczekującego na decyzję.
    /// </summary>
    public sealed class WynikZwolnieniaStanowiska
    {
        /// <summary>
        /// Rodzaj wyniku zwolnienia.
        /// </summary>
        public ZwolnienieStanowiska Rodzaj { get; set; }

        /// <summary>
        /// Liczba zajętych stanowisk.
        /// </summary>
        public int? ZajeteStanowiska { get; set; }

        /// <summary>
        /// Limit stanowisk licencji.
        /// </summary>
        public int? Stanowiska { get; set; }

        /// <summary>
        /// Id prośby o zwolnienie, gdy zwolnienie czeka.
        /// </summary>
        public long? IdProsby { get; set; }

        /// <summary>
        /// Kiedy zgłoszono prośbę o zwolnienie.
        /// </summary>
        public DateTime? ProsbaZgloszona { get; set; }

        /// <summary>
        /// Czy ta prośba była już wtedy zgłoszona.
        /// </summary>
        public bool ProsbaJuzCzekala { get; set; }
    }

    /// <summary>
    /// Dane nowego konta pracowniczego wysyłane z zaproszeniem.
    /// </summary>
    public sealed class NoweKontoPracownicze
    {
        public string Email { get; set; } = string.Empty;
        public string? Imie { get; set; }
        public string? Nazwisko { get; set; }

        /// <summary>
        /// Id licencji przypisywanych nowemu kontu.
        /// </summary>
        public List<int> IdLicencji { get; set; } = new List<int>();
    }

    /// <summary>
    /// Stan dostępu konta pracowniczego — zwracany przez wstrzymywanie
    /// i wznawianie dostępu.
    /// </summary>
    public sealed class StanDostepuPracownika
    {
        /// <summary>
        /// Id konta, którego dotyczy stan.
        /// </summary>
        [JsonProperty("subaccountId")]
        public int IdKonta { get; set; }

        /// <summary>
        /// Czy dostęp jest wstrzymany.
        /// </summary>
        [JsonProperty("accessSuspended")]
        public bool DostepWstrzymany { get; set; }

        /// <summary>
        /// Od kiedy dostęp jest wstrzymany.
        /// </summary>
        [JsonProperty("accessSuspendedAt")]
        public DateTime? DostepWstrzymanyOd { get; set; }
    }

    /// <summary>
    /// Wynik odebrania dostępu kontu pracowniczemu.
    /// </summary>
    public sealed class WynikOdebraniaDostepu
    {
        /// <summary>
        /// Ile stanowisk zwolniono od razu.
        /// </summary>
        [JsonProperty("releasedActivations")]
        public int? ZwolnioneStanowiska { get; set; }

        /// <summary>
        /// Ile stanowisk czeka na zwolnienie.
        /// </summary>
        [JsonProperty("pendingReleaseActivations")]
        public int? CzekajaceStanowiska { get; set; }

        /// <summary>
        /// Flaga zwolnienia czekającego na decyzję, przychodząca jako wartość logiczna, liczba albo tablica.
        /// </summary>
        [JsonProperty("releasePending")]
        [JsonConverter(typeof(FlagaLubLiczbaConverter))]
        public int? ZwolnienieCzekaFlaga { get; set; }

        /// <summary>
        /// Liczba próśb, które czekają, 0 gdy zwolniono bezpośrednio.
        /// </summary>
        [JsonIgnore]
        public int LiczbaCzekajacych =>
            Math.Max(0, this.CzekajaceStanowiska ?? this.ZwolnienieCzekaFlaga ?? 0);

        /// <summary>
        /// Czy jakieś zwolnienie czeka na decyzję.
        /// </summary>
        [JsonIgnore]
        public bool ZwolnienieCzeka => this.LiczbaCzekajacych > 0;

        /// <summary>
        /// Identyfikatory oczekujących próśb.
        /// </summary>
        [JsonProperty("requestIds")]
        public List<long> IdProsb { get; set; } = new List<long>();
    }

    /// <summary>
    /// Czyta flagę zwolnienia, która przychodzi jako wartość logiczna, liczba
    /// albo tablica próśb.
    /// </summary>
    internal sealed class FlagaLubLiczbaConverter : JsonConverter
    {
        /// <summary>
        /// Accepts only int and int?, the types of the two flag properties that name this converter
        /// in their attributes.
        /// </summary>
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(int?) || objectType == typeof(int);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole token consumes an array completely, so the reader ends after the
            // value whatever its shape.
            var token = Newtonsoft.Json.Linq.JToken.Load(reader);
            switch (token.Type)
            {
                // true gives 1 and false gives 0.
                case Newtonsoft.Json.Linq.JTokenType.Boolean: return token.ToObject<bool>() ? 1 : 0;
                case Newtonsoft.Json.Linq.JTokenType.Integer: return token.ToObject<int>();
                // Fractions are truncated toward zero: 2.9 gives 2, and 0.5 gives 0 and so reads
                // as not pending.
                case Newtonsoft.Json.Linq.JTokenType.Float: return (int)token.ToObject<double>();
                // An array yields its element count, so an empty array means nothing is pending.
                case Newtonsoft.Json.Linq.JTokenType.Array: return ((Newtonsoft.Json.Linq.JArray)token).Count;
                // Null, strings and objects become null, which ZwolnienieCzeka and
                // LiczbaCzekajacych treat as zero.
                default: return (int?)null;
            }
        }

        /// <summary>
        /// The value is written back as a plain number or null, never in the boolean or array form
        /// it may have arrived in.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => serializer.Serialize(writer, value);
    }
}
