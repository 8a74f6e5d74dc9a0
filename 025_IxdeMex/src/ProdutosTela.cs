using System.Windows.Forms;
using QUARANIA.CrossCutting;
using QUARANIA.DAO.Model;
using Wl.Domain;

public class ProdutosTela
{
    /// <summary>
    /// Leaves ints and decimals at 0 and strings null until the properties are set.
    /// </summary>
    public ProdutosTela() { }

    /// <summary>
    /// Builds a ProdutosSQL from only four values: ID, LbText as the name, LbPreco as the price and
    /// qtd. The layout, label, Valor and tax fields are not carried over.
    /// </summary>
    public ProdutosSQL ToDomain()
    {
        ProdutosSQL Itens = new ProdutosSQL();

        Itens.ID = this.ID;
        // The name is taken from the label text, not from TEXT or NAME.
        Itens.Nome = this.LbText;
        Itens.Preco = this.LbPreco;
        Itens.Qtd = qtd;
        return Itens;
    }

    /// <summary>
    /// Copies all 19 properties one to one into a new ProdutosTelaDomain. A property added to this
    /// class must also be added here and to the copy constructor, or it will be left at its
    /// default.
    /// </summary>
    public ProdutosTelaDomain ToSat()
    {
        ProdutosTelaDomain Itens = new ProdutosTelaDomain();
        Itens.ID = this.ID;
        Itens.TAG = TAG;
        Itens.TEXT = this.TEXT;
        Itens.WIDTH = this.WIDTH;
        Itens.HEIGHT = this.HEIGHT;
        Itens.LOCATION = this.LOCATION;
        Itens.NAME = this.NAME;
        Itens.LbWidth = this.LbWidth;
        Itens.LbName = this.LbName;
        Itens.LbTag = this.LbTag;
        Itens.LbText = this.LbText;
        Itens.LbPreco = this.LbPreco;
        Itens.LbProduto = this.LbProduto;
        Itens.DsProduto = this.DsProduto;
        Itens.qtd = this.qtd;
        Itens.Valor = this.Valor;
        Itens.IdExterno = this.IdExterno;
        Itens.NCM = this.NCM;
        Itens.Aliquota = this.Aliquota;
        return Itens;
    }

    /// <summary>
    /// Copies the layout, label, price, quantity, value and tax fields from another entry. Strings are
    /// immutable, so sharing their references leaves the two entries independent.
    /// </summary>
    public ProdutosTela(ProdutosTela Itens)
    {
        // A null argument throws NullReferenceException on this first access, before anything is
        // copied.
        this.ID = Itens.ID;
        this.TAG = Itens.TAG;
        this.TEXT = Itens.TEXT;
        this.WIDTH = Itens.WIDTH;
        this.HEIGHT = Itens.HEIGHT;
        this.LOCATION = Itens.LOCATION;
        this.NAME = Itens.NAME;
        this.LbWidth = Itens.LbWidth;
        this.LbName = Itens.LbName;
        this.LbTag = Itens.LbTag;
        this.LbText = Itens.LbText;
        this.LbPreco = Itens.LbPreco;
        this.LbProduto = Itens.LbProduto;
        this.DsProduto = Itens.DsProduto;
        this.qtd = Itens.qtd;
        this.Valor = Itens.Valor;
        this.IdExterno = Itens.IdExterno;
        this.NCM = Itens.NCM;
        this.Aliquota = Itens.Aliquota;
    }

    public int ID 
    { 
      get; 
      set; 
    }
    public string TAG 
    { 
      get; 
      set; 
    }
    public string TEXT 
    { 
      get; 
      set; 
    }
    public int WIDTH 
    { 
      get; 
      set; 
    }
    public int HEIGHT 
    { 
      get; 
      set; 
    }
    public int LOCATION 
    { 
      get; 
      set; 
    }
    public string NAME 
    { 
      get; 
      set; 
    }
    public int LbWidth
    { 
      get; 
      set; 
    }
    public string LbName 
    { 
      get; 
      set; 
    }
    public string LbTag 
    { 
      get; 
      set; 
    }
    public string LbText 
    { 
      get; 
      set; 
    }
    public decimal LbPreco 
    { 
      get; 
      set; 
    }
    public string LbProduto 
    { 
      get; 
      set; 
    }
    public string DsProduto 
    { 
      get; 
      set; 
    }
    public int qtd 
    { 
      get; 
      set; 
    }
    public decimal Valor 
    { 
      get; 
      set; 
    }
    public string IdExterno 
    { 
      get; 
      set; 
    }
    public string NCM 
    { 
      get; 
      set; 
    }
    public string Aliquota 
    { 
      get; 
      set; 
    }
}
