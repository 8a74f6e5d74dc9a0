/*
 * Contract for a window that shows dialogs and short notices.
 */
namespace ZensaLor.Ui.Wpf.Dialogi;

internal interface IOknoDialogow
{
    Task<string?> PokazDialogAsync(DialogPanelu dialog);

    void ZamknijDialog(string? wynik);

    void PokazUwage(string tekst, bool udalo = true);
}
