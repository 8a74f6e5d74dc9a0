/*
 * Enumerates the two values, Jasny and Ciemny, of WariantMotywu.
 */
namespace ZensaLor.Ui.Wpf.Motyw;

public enum WariantMotywu
{
    Jasny,
    Ciemny,
}
