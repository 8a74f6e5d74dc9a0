using System.Collections.Generic;
using System.Globalization;
using QUARANIA.DAO.Model;

namespace IxdeMex.Models
{
    /// <summary>
    /// The shop's data as the back office sends it (GetDadosPDVOff): users, menus and products.
    /// </summary>
    public class ModelRecebimento
    {
        public string nome_loja { get; set; }
        public string thema_b64 { get; set; }
        public string tipo_loja { get; set; }
        public List<ProdutoRecebido> Produto { get; set; } = new List<ProdutoRecebido>();
        public List<UsuarioRecebido> Usuario { get; set; } = new List<UsuarioRecebido>();
        public List<CategoriaRecebida> Categoria { get; set; } = new List<CategoriaRecebida>();
    }

    public class ProdutoRecebido
    {
        public int id { get; set; }
        public string nome { get; set; }
        public decimal preco { get; set; }
        public int id_categoria { get; set; }
        public string ncm { get; set; }
        public string aliquota { get; set; }
        public string barcode { get; set; }
        public int estoque { get; set; }
        public string imagem_b64 { get; set; }

        /// <summary>
        /// ID is never set here, so it stays 0. SincronizacaoService.InsereProdutos then takes the
        /// ID of a local product with the same IdExterno, and when there is none Repositorio.Insert
        /// lets SQLite number the row.
        /// </summary>
        public QUARANIA.DAO.Model.Tabelas.Produtos ToDomain()
        {
            // Preco is text, and the decimal is written with the invariant culture. So 12.5
            // becomes "12.5" even on a machine whose culture uses a decimal comma.
            return new QUARANIA.DAO.Model.Tabelas.Produtos
            {
                Nome = nome,
                Preco = preco.ToString(CultureInfo.InvariantCulture),
                IdExterno = id,
                IdMenuExterno = id_categoria,
                QtdEstoque = estoque,
                NCM = ncm,
                Aliquota = aliquota,
                barcode = barcode,
                imagem_b64 = imagem_b64
            };
        }
    }

    public class UsuarioRecebido
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string login { get; set; }
        public string senha { get; set; }

        public UsuariosSQL ToDomain()
        {
            return new UsuariosSQL { IdRemoto = id, Nome = nome, login = login, senha = senha };
        }
    }

    public class CategoriaRecebida
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string imagem { get; set; }

        public MenusSQL ToDomain()
        {
            return new MenusSQL { ID_Externo = id, Nome = nome, Imagem = imagem };
        }
    }
}
