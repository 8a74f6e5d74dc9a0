/*
 * Services called by the screens. Most of their methods pass straight through to a DAO.
 * CaixaService, ProdutosService and AjustesService also inherit the generic whole-row reads and
 * writes of Repositorio. Only SincronizacaoService.InsereProdutos has logic of its own: it keeps
 * local product IDs stable when the product list is replaced.
 */
using System.Collections.Generic;
using System.Linq;
using QUARANIA.DAO;
using QUARANIA.DAO.Model;
using QUARANIA.DAO.Model.Tabelas;

namespace QUARANIA.Service
{
    /// <summary>Orders to send, and the shop data received from the back office.</summary>
    public class SincronizacaoService
    {
        private readonly SincronizacaoDAO dao = new SincronizacaoDAO();

        public List<PedidosSQL> ListarPedidos(PedidosSQL Itens) { return dao.ListaPedidosPendentes(Itens); }
        public List<ProdutoSincSQL> ListarProdutosPendentes(int IDPedido) { return dao.ListarProdutosPendentes(IDPedido); }
        public List<PagamentoSincSQL> ListaPagamentosPendentes(int IDPedido) { return dao.ListaPagamentosPendentes(IDPedido); }
        public void ConfirmaSincronismo(string Ids) { dao.ConfirmaSincronismo(Ids); }
        public void ConfirmaSincronismoCaixas(string Ids) { dao.ConfirmaSincronismoCaixas(Ids); }
        public void InsereMenus(List<MenusSQL> Itens) { dao.InsereMenus(Itens); }
        public void AjustaRelacionamentos() { dao.AjustaRelacionamento(); }
        public void InsereUsuarios(List<UsuariosSQL> Itens) { dao.InsereUsuarios(Itens); }

        /// <summary>Replaces the products with the back office's list; a product already here
        /// (same IdExterno) keeps its local ID, which the items of pending orders refer to.</summary>
        public void InsereProdutos(List<Produtos> Itens)
        {
            var repositorio = new Repositorio<Produtos>();
            // The local rows are read before ApagaProdutosSinc runs, so their pairs of ID and
            // IdExterno are still at hand afterwards.
            var locais = repositorio.GetAll().ToList();
            dao.ApagaProdutosSinc();
            foreach (var i in Itens)
            {
                // FirstOrDefault over the int IDs gives 0 when no local product has this
                // IdExterno, and Repositorio.Insert then lets SQLite number the row. For example,
                // a local row with ID 7 and IdExterno 120 makes received product 120 go back in as
                // ID 7. If two local rows share an IdExterno, the one with the lower ID wins,
                // because GetAll orders by ID.
                i.ID = locais.Where(p => p.IdExterno == i.IdExterno).Select(p => p.ID).FirstOrDefault();
                repositorio.Insert(i);
            }
        }
    }

    /// <summary>
    /// Besides the DAO calls for opening and closing the till, it inherits Find, GetAll, GetById,
    /// Insert and Update on the Caixa table.
    /// </summary>
    public class CaixaService : Repositorio<Caixa>
    {
        private readonly CaixaDAO dao = new CaixaDAO();

        public List<CaixaSQL> ListaDadosCaixa(CaixaSQL itens) { return dao.ListaDadosCaixa(itens); }
        public void InsereAberturaCaixa(CaixaSQL itens) { dao.InsereAberturaCaixa(itens); }
        public void InsereFechamentoCaixa(CaixaSQL itens) { dao.InsereFechamentoCaixa(itens); }
        public SomaFechamento SomaFechamento(SomaFechamento itens) { return dao.SomaFechamento(itens); }
        public CaixaSQL DadosCaixa(CaixaSQL itens) { return dao.DadosCaixa(itens); }
    }

    public class AjustesDiversosService
    {
        private readonly AjustesDAO dao = new AjustesDAO();

        public AjustesIniciaisSQL RetornaFonts(AjustesIniciaisSQL itens) { return dao.RetornaFonts(itens); }
        public void GravaFonts(AjustesIniciaisSQL itens) { dao.GravaFonts(itens); }
    }

    /// <summary>Menus and products of the sales screen.</summary>
    public class TelaService
    {
        public ProdutosSQL CapturaProduto(int ID) { return new ProdutosDAO().CapturaProduto(ID); }
        public List<MenusSQL> ListaMenu(MenusSQL itens) { return new MenusDAO().ListarMenusSQL(itens); }
        public List<ProdutosSQL> ListaProdutos(ProdutosSQL itens) { return new ProdutosDAO().ListarProdutos(itens); }
    }

    /// <summary>
    /// Adds nothing, so products are read and written only through the generic Repositorio members.
    /// </summary>
    public class ProdutosService : Repositorio<Produtos>
    {
    }

    public class PagamentosService
    {
        private readonly PagamentoDAO dao = new PagamentoDAO();

        public List<PagamentosSQL> ListaPagamentos(PagamentosSQL itens) { return dao.ListarPagamentos(itens); }
        public void InsereFechamento(List<FechamentoSQL> itens) { dao.InsereFechamento(itens); }
        /// <summary>
        /// xml is optional, and a caller that passes none hands null on to the DAO.
        /// </summary>
        public void InserePedidoCompleto(List<PagamentosSQL> ItensPGTO, List<ProdutosSQL> ItensProd, int IdUsuario, string xml = null) { dao.InserePedidoCompleto(ItensPGTO, ItensProd, IdUsuario, xml); }
    }

    public class AjustesService : Repositorio<Ajustes>
    {
    }
}
