/*
 * Describes one dialog button as an id and two other strings, an optional async action returning
 * bool, and a settable WPF Button.
 */
namespace ZensaLor.Ui.Wpf.Dialogi;

using System.Windows.Controls;

internal sealed class PrzyciskDialogu(
    string id,
    string napis,
    string styl,
    Func<Task<bool>>? akcja = null)
{
    public string Id { get; } = id;
    public string Napis { get; } = napis;
    public string Styl { get; } = styl;
    public Func<Task<bool>>? Akcja { get; } = akcja;
    public Button? Kontrolka { get; set; }
}
