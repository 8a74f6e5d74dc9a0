using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace ZensaLor.SDK.Client.Core.Storage
{
    /// <summary>
    /// Tozsamosc maszyny i uzytkownika, z ktorymi pracuje cache.
    /// </summary>
    internal sealed class Stanowisko
    {
        /// <summary>
        /// Sources are delegates, so detection runs only on first use. Results are kept in the two
        /// fields below.
        /// </summary>
        private readonly Func<string> _odcisk;
        private readonly Func<string> _uzytkownik;
        private string _odciskWyliczony;
        private string _uzytkownikWyliczony;

        private Stanowisko(Func<string> odcisk, Func<string> uzytkownik)
        {
            _odcisk = odcisk;
            _uzytkownik = uzytkownik;
        }

        /// <summary>
        /// Tozsamosc wykrywana po stronie SDK - SID biezacego konta Windows i odcisk
        /// maszyny z <see cref="Security.HardwareFingerprint"/>.
        /// </summary>
        public static Stanowisko Biezace()
        {
            // The hardware fingerprint is not generated until Odcisk is first read.
            return new Stanowisko(
                () => Security.HardwareFingerprint.Generate().HardwareId,
                BiezacyUzytkownik);
        }

        /// <summary>
        /// Tozsamosc narzucona z zewnatrz.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// Gdy odcisk lub uzytkownik jest pusty.
        /// </exception>
        public static Stanowisko Podane(string odcisk, string uzytkownik)
        {
            // An empty string is rejected like null, so cached identities are never empty.
            if (string.IsNullOrEmpty(odcisk))
                throw new ArgumentNullException(nameof(odcisk));

            if (string.IsNullOrEmpty(uzytkownik))
                throw new ArgumentNullException(nameof(uzytkownik));

            return new Stanowisko(() => odcisk, () => uzytkownik);
        }

        /// <summary>
        /// Odcisk stanowiska. Wyliczany na zadanie i zapamietywany.
        /// </summary>
        public string Odcisk
        {
            // A null result is not cached, so the delegate runs again on the next read.
            get { return _odciskWyliczony ?? (_odciskWyliczony = _odcisk()); }
        }

        public string Uzytkownik
        {
            get { return _uzytkownikWyliczony ?? (_uzytkownikWyliczony = _uzytkownik()); }
        }

        /// <summary>
        /// Skrot SHA-256 podanego identyfikatora, zapisany szesnastkowo.
        /// </summary>
        public static string SkrotUzytkownika(string identyfikator)
        {
            // 32 hash bytes give 64 lowercase hex characters. A null input throws from
            // Encoding.GetBytes.
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(identyfikator));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        internal static string BiezacyUzytkownik()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    SecurityIdentifier sid = identity.User;
                    if (sid != null)
                    {
                        // The SID: and KONTO: prefixes keep the two sources from ever hashing the
                        // same text.
                        return SkrotUzytkownika("SID:" + sid.Value);
                    }
                }
            }
            catch (Exception)
            {
                // Identyfikacji Windows moze zabraknac - spadamy na nazwe konta.
            }

            // The name is lowercased so differently cased logins hash alike. The result differs
            // from the SID-based hash of the same account, so a fallback session is stored under a
            // different uzytkownik.
            return SkrotUzytkownika(
                "KONTO:" + (Environment.UserDomainName + "\\" + Environment.UserName).ToLowerInvariant());
        }
    }
}
