/*
 * Seven notification kinds, implicitly numbered 0 to 6, so reordering members changes their
 * values.
 */
namespace ZensaLor.SDK.Client.Core.Models;

/// <summary>Rodzaj powiadomienia o licencji.</summary>
public enum RodzajPowiadomienia
{
    Wygasa,
    Wygasla,
    KoniecPracyBezPolaczenia,
    Demo,
    ZmianaCzasu,
    PodstawaWygasa,
    PodstawaWygasla
}
