namespace Cybevia.Framework.TCP.TEF.Data;

/// <summary>
/// Parâmetros de configuração do componente ACBr TEF
/// </summary>
public record TefConfig
{
    /// <summary>
    /// Defaults to 0 if never set; the string properties below default to null.
    /// </summary>
    public int Modelo { get; set; }
    public string PortaPinPad { get; set; }
    public string EmpresaRazao { get; set; }
    public string EmpresaCnpj { get; set; }
}
