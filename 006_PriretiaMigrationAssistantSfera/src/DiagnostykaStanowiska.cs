/*
 * Looks up the COM registration behind the registered ProgID under HKEY_CLASSES_ROOT, classifies
 * the server path it finds into a LiniaSfery value by folder fragment, and turns that into a
 * readable diagnostic line. Opis and StanowiskoObsluguje each go back to SciezkaSfery, so nothing
 * is cached and every call reads the current registry state.
 */
using System;

namespace Priretia.MigrationAssistant.Sfera
{
    /// <summary>
    /// Czytelna diagnostyka stanowiska: skąd pochodzi zarejestrowana Sfera.
    /// <para>
    /// To <b>diagnostyka rozmowy ze Sferą</b>, nie prawda o silniku: o silniku
    /// rozstrzyga <see cref="SferaSession.Linia"/>, odczytane z podmiotu przez
    /// <see cref="RozpoznanieLinii"/>.
    /// </para>
    /// </summary>
    internal static class DiagnostykaStanowiska
    {
        internal static string SciezkaSfery()
        {
            // Any exception while reading the registry is reported as null, which Linia maps to
            // Brak, the same result as an unregistered ProgID.
            try
            {
                // ProgID InsERT.GT -> CLSID -> ścieżka serwera COM
                using (var progId = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"InsERT.GT\CLSID"))
                {
                    // GetValue(null) reads the key's default value, which holds the CLSID string;
                    // a missing key leaves progId null, and the ?. chain then yields null.
                    var classId = progId?.GetValue(null) as string;
                    if (string.IsNullOrEmpty(classId)) return null;

                    // najpierw serwer w procesie, potem serwer lokalny
                    using (var inproc = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\" + classId + @"\InprocServer32"))
                    {
                        // The in-process server path wins. LocalServer32 is read only when
                        // InprocServer32 is missing or empty, and its value is returned even if it
                        // is empty.
                        var sciezka = inproc?.GetValue(null) as string;
                        if (!string.IsNullOrEmpty(sciezka)) return sciezka;
                    }
                    using (var lokalny = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\" + classId + @"\LocalServer32"))
                        return lokalny?.GetValue(null) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal enum LiniaSfery { Nieznana, Gt, Navireo, Brak }

        internal static LiniaSfery Linia(string sciezka)
        {
            // Order matters: a path that contains both a Navireo fragment and a GT fragment is
            // classified as Navireo, because that check runs first. A path under neither folder
            // gives Nieznana.
            if (string.IsNullOrEmpty(sciezka)) return LiniaSfery.Brak;
            if (sciezka.IndexOf(@"\Navireo\", StringComparison.OrdinalIgnoreCase) >= 0) return LiniaSfery.Navireo;
            if (sciezka.IndexOf(@"\InsERT GT\", StringComparison.OrdinalIgnoreCase) >= 0
                || sciezka.IndexOf(@"\Subiekt GT\", StringComparison.OrdinalIgnoreCase) >= 0) return LiniaSfery.Gt;
            return LiniaSfery.Nieznana;
        }

        internal static string Opis()
        {
            var sciezka = SciezkaSfery();
            // A null path maps to Brak and produces the not-registered message. Nieznana falls
            // through to default, which prints the raw path.
            switch (Linia(sciezka))
            {
                case LiniaSfery.Brak:
                    return "ProgID InsERT.GT nie jest zarejestrowany na tym stanowisku - nie ma tu zainstalowanego żadnego produktu InsERT ze Sferą.";
                case LiniaSfery.Navireo:
                    return $"Sfera na tym stanowisku pochodzi z instalacji Navireo ({sciezka}). Ta biblioteka obsługuje obie linie, więc sama w sobie nie blokuje podmiotu Subiekta GT.";
                case LiniaSfery.Gt:
                    return $"Sfera na tym stanowisku pochodzi z linii GT ({sciezka}).";
                default:
                    return $"Sfera na tym stanowisku: {sciezka} - nie rozpoznaję linii produktu po ścieżce.";
            }
        }

        /// <summary>Czy stanowisko ma w ogóle jakąś Sferę pod ProgID InsERT.GT.</summary>
        internal static bool StanowiskoObsluguje() => Linia(SciezkaSfery()) != LiniaSfery.Brak;
    }
}
