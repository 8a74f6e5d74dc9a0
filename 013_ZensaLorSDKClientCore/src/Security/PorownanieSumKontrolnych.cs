using System.Security.Cryptography;

namespace ZensaLor.SDK.Client.Core.Security
{
    /// <summary>
    /// Porównanie sum kontrolnych (HMAC) w stałym czasie, niezależnym od miejsca pierwszej różnicy.
    /// </summary>
    public static class PorownanieSumKontrolnych
    {
        /// <summary>Czy obie sumy są równe. Brak którejkolwiek daje <c>false</c>.</summary>
        public static bool Rowne(byte[]? a, byte[]? b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return CryptographicOperations.FixedTimeEquals(a, b);
        }
    }
}
