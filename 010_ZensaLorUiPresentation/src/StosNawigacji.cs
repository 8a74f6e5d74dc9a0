using System;
using System.Collections.Generic;

namespace ZensaLor.Ui.Presentation
{
    /// <summary>
    /// Ile stronic zdjąć ze stosu nawigacji okna licencji. Stronica na dnie (korzeń) nigdy nie jest
    /// zdejmowana; liczby liczone są od wierzchu, tak jak zdejmowanie od końca listy.
    /// </summary>
    public static class StosNawigacji
    {
        /// <summary>Ile zdjąć, żeby na wierzchu została stronica o indeksie <paramref name="indeks"/>; spoza stosu - nic.</summary>
        public static int IleZdjacDoPoziomu(int liczba, int indeks)
        {
            if (indeks < 0 || indeks >= liczba) return 0;
            return liczba - indeks - 1;
        }

        /// <summary>Ile zdjąć, żeby został sam korzeń.</summary>
        public static int IleZdjacPonadKorzeniem(int liczba) => liczba > 1 ? liczba - 1 : 0;

        /// <summary>Ile kolejnych stronic od wierzchu spełnia <paramref name="pasuje"/> (bez korzenia).</summary>
        public static int IleZdjac<T>(IReadOnlyList<T> stos, Func<T, bool> pasuje)
        {
            if (stos == null) throw new ArgumentNullException(nameof(stos));
            if (pasuje == null) throw new ArgumentNullException(nameof(pasuje));
            int ile = 0;
            for (int i = stos.Count - 1; i > 0 && pasuje(stos[i]); i--) ile++;
            return ile;
        }
    }
}
