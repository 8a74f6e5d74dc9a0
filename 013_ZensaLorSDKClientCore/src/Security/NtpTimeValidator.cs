using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLor.SDK.Client.Core.Security
{
    /// <summary>
    /// Porównuje zegar komputera z serwerem czasu (SNTP, UDP 123). Gdy żaden serwer nie odpowie
    /// w czasie, wynik jest miękki: zegar uznany za poprawny, bez czasu serwera i różnicy.
    /// </summary>
    public static class NtpTimeValidator
    {
        /// <summary>Serwery czasu pytane po kolei. Ustawienie hosta wskazuje inny serwer.</summary>
        public static string[] Serwery { get; set; } = { "pool.ntp.org", "time.windows.com" };

        /// <summary>Port serwera czasu.</summary>
        public static int Port { get; set; } = 123;

        /// <returns>
        /// (czy zegar mieści się w tolerancji, czas serwera UTC, różnica: zegar komputera minus czas serwera).
        /// </returns>
        public static async Task<(bool JestPoprawny, DateTime? CzasSerwera, TimeSpan? Roznica)> ValidateSystemTimeAsync(
            TimeSpan tolerancja, TimeSpan limitCzasu, CancellationToken cancellationToken = default)
        {
            foreach (string serwer in Serwery ?? Array.Empty<string>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                DateTime? czas = await ZapytajAsync(serwer, limitCzasu, cancellationToken).ConfigureAwait(false);
                if (czas != null)
                {
                    TimeSpan roznica = DateTime.UtcNow - czas.Value;
                    return (roznica.Duration() <= tolerancja.Duration(), czas, roznica);
                }
            }

            return (true, null, null);
        }

        private static async Task<DateTime?> ZapytajAsync(string serwer, TimeSpan limitCzasu, CancellationToken cancellationToken)
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            limit.CancelAfter(limitCzasu);
            try
            {
                IPAddress[] adresy = await Dns.GetHostAddressesAsync(serwer, limit.Token).ConfigureAwait(false);
                if (adresy.Length == 0)
                {
                    return null;
                }

                using var udp = new UdpClient(adresy[0].AddressFamily);
                var zapytanie = new byte[48];
                zapytanie[0] = 0x1B; // LI = 0, VN = 3, Mode = 3 (klient)
                await udp.SendAsync(zapytanie, new IPEndPoint(adresy[0], Port), limit.Token).ConfigureAwait(false);
                UdpReceiveResult odpowiedz = await udp.ReceiveAsync(limit.Token).ConfigureAwait(false);
                DateTime odebrano = DateTime.UtcNow;
                if (odpowiedz.Buffer.Length < 48)
                {
                    return null;
                }

                // Transmit Timestamp (bajty 40-47): sekundy i ułamek od 1900-01-01.
                ulong sekundy = (ulong)odpowiedz.Buffer[40] << 24 | (ulong)odpowiedz.Buffer[41] << 16 | (ulong)odpowiedz.Buffer[42] << 8 | odpowiedz.Buffer[43];
                ulong ulamek = (ulong)odpowiedz.Buffer[44] << 24 | (ulong)odpowiedz.Buffer[45] << 16 | (ulong)odpowiedz.Buffer[46] << 8 | odpowiedz.Buffer[47];
                if (sekundy == 0)
                {
                    return null;
                }

                double milisekundy = sekundy * 1000.0 + ulamek * 1000.0 / 0x100000000L;
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milisekundy);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                return null;
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
