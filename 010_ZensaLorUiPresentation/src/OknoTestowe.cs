using System;
using System.Collections.Generic;
using ZensaLor.Ui.Presentation.Modele;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Wynik uzyskania licencji demonstracyjnej.
    /// </summary>
    public sealed class WynikDemo
    {
        /// <param name="kluczLicencji">Klucz licencji demonstracyjnej.</param>
        /// <param name="wazneDo">Do kiedy licencja jest ważna.</param>
        /// <param name="dni">Na ile dni przyznano licencję.</param>
        /// <param name="poziom">Przyznany poziom.</param>
        /// <param name="email">Adres e-mail podany przy zgłoszeniu.</param>
        /// <param name="funkcje">Funkcje dostępne w licencji demonstracyjnej.</param>
        public WynikDemo(string kluczLicencji, DateTime wazneDo, int dni, string poziom,
            string email, IReadOnlyList<string>? funkcje = null)
        {
            // Only the key is mandatory. The email falls back to empty and the feature list to an
            // empty array. Poziom is stored as given and may be null.
            KluczLicencji = kluczLicencji ?? throw new ArgumentNullException(nameof(kluczLicencji));
            WazneDo = wazneDo;
            Dni = dni;
            Poziom = poziom;
            Email = email ?? string.Empty;
            Funkcje = funkcje ?? Array.Empty<string>();
        }

        /// <summary>Funkcje dostępne w licencji demonstracyjnej.</summary>
        public IReadOnlyList<string> Funkcje { get; }

        /// <summary>Klucz licencji demonstracyjnej.</summary>
        public string KluczLicencji { get; }

        /// <summary>Do kiedy licencja jest ważna.</summary>
        public DateTime WazneDo { get; }

        /// <summary>Na ile dni przyznano licencję.</summary>
        public int Dni { get; }

        /// <summary>Przyznany poziom.</summary>
        public string Poziom { get; }

        /// <summary>Adres e-mail podany przy zgłoszeniu.</summary>
        public string Email { get; }
    }

    /// <summary>
    /// Zamówienie zakupu: który program i który poziom.
    /// </summary>
    public sealed class ZamowienieZakupu
    {
        /// <exception cref="ArgumentNullException">Brak nazwy programu albo poziomu.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Identyfikator produktu musi być dodatni.</exception>
        public ZamowienieZakupu(int idProduktu, string nazwaProgramu, PoziomOferty poziom)
        {
            // A zero or negative product id is rejected before any field is set, so every order
            // refers to a positive product id.
            if (idProduktu <= 0)
                throw new ArgumentOutOfRangeException(nameof(idProduktu),
                    "Zakup wymaga znanego produktu.");

            IdProduktu = idProduktu;
            NazwaProgramu = nazwaProgramu ?? throw new ArgumentNullException(nameof(nazwaProgramu));
            // Poziom must be non-null because Opis reads Poziom.Nazwa.
            Poziom = poziom ?? throw new ArgumentNullException(nameof(poziom));
        }

        /// <summary>Identyfikator produktu.</summary>
        public int IdProduktu { get; }

        public string NazwaProgramu { get; }

        /// <summary>Wybrany poziom licencji z katalogu.</summary>
        public PoziomOferty Poziom { get; }

        /// <summary>Nazwa programu z nazwą poziomu.</summary>
        public string Opis => NazwaProgramu + " " + Poziom.Nazwa;
    }
}
