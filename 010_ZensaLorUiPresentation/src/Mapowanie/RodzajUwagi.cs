namespace ZensaLor.Ui.Presentation.Mapowanie
{
    /// <summary>Rodzaj uwagi pod pytaniem albo komunikatem - decyduje o jej barwie.</summary>
    public enum RodzajUwagi
    {
        Zwykla,
        Ostrzezenie,
        Alarm
    }
}
