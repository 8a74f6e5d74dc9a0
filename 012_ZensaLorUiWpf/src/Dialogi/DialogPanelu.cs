/*
 * Describes a dialog as an optional title, an optional content element and an ordered list of
 * buttons, with settings for Domyslny and for Escape.
 */
namespace ZensaLor.Ui.Wpf.Dialogi;

using System.Windows;

internal sealed class DialogPanelu(
    string? tytul,
    FrameworkElement? srodek,
    params PrzyciskDialogu[] przyciski)
{
    public string? Tytul { get; } = tytul;
    public FrameworkElement? Srodek { get; } = srodek;
    public IReadOnlyList<PrzyciskDialogu> Przyciski { get; } = przyciski;
    public string? Domyslny { get; set; }
    /// <summary>Escape zamyka dialog.</summary>
    public bool EscapeZamyka { get; set; } = true;

    /// <summary>
    /// Walks the buttons in order and returns the first whose Id equals id, or null if none does.
    /// </summary>
    public PrzyciskDialogu? Przycisk(string id)
    {
        foreach (var p in Przyciski)
        {
            if (p.Id == id)
            {
                return p;
            }
        }

        return null;
    }
}
