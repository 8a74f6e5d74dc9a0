/*
 * Records till sessions in the Caixa table and reports on them. Opening a till inserts a row with
 * a null closing value. Closing finds a row whose closing value is still null and fills in the
 * amount, time and user, so opening must come first. SomaFechamento and DadosCaixa look only at
 * the row with the highest ID, the latest session, while ListaDadosCaixa returns the rows still
 * flagged Sincronizado = 0. Times come from datetime('now','localtime') as YYYY-MM-DD HH:MM:SS
 * text, which compares correctly as plain strings.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Linq;
using QUARANIA.DAO.Model;


namespace QUARANIA.DAO
{
    public class CaixaDAO
    {
        /// <summary>
        /// Connection DEV / Produção
        /// </summary> 
        public string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = System.Configuration.ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();

        public void InsereAberturaCaixa(CaixaSQL itens)
        {
            var query = " insert into Caixa ";
            query += "      (VlCaixaAbertura, DataHoraAbertura, IdUsuarioAbertura, Sincronizado)";
            query += "         Values  ";
            // Sincronizado starts at 0 so the new session is listed by ListaDadosCaixa, and
            // VlCaixaFechamento stays null, which marks the session as open.
            query += "      (@VlCaixaAbertura,(datetime('now','localtime')), @IdUsuarioAbertura, 0)  ";
            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }


            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                // IdUsuarioAbertura is sent as text, whereas IdUsuarioFechamento below is passed
                // as it is.
                var result = conexao.Execute(query, new { itens.VlCaixaAbertura, IdUsuarioAbertura = itens.IdUsuarioAbertura.ToString() });
               
            }
        }

        public void InsereFechamentoCaixa(CaixaSQL itens)
        {
            int caixa_id = 0;
            // ISNULL is SQLite's postfix form of IS NULL. With several open rows, FirstOrDefault
            // takes whichever row SQLite returns first, since there is no ORDER BY. With no open
            // row, caixa_id stays 0 and the update changes no row.
            var query = " select ID from Caixa where VlCaixaFechamento ISNULL";

            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }
            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                caixa_id = conexao.Query<int>(query).FirstOrDefault();
            }

            query = " update Caixa set  ";
            query += " VlCaixaFechamento = @VlCaixaFechamento, ";
            query += " DataHoraFechamento = (datetime('now','localtime')), ";
            query += " IdUsuarioFechamento = @IdUsuarioFechamento ";
            query += " where ID = @ID";

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                var result = conexao.Execute(query, new { itens.VlCaixaFechamento, itens.IdUsuarioFechamento, ID = caixa_id });
                // A till the back office confirmed while open is listed again, so its closing is sent.
                conexao.Execute(" update Caixa set Sincronizado = 0 where ID = @ID ", new { ID = caixa_id });
            }
        }

        public SomaFechamento SomaFechamento(SomaFechamento itens)
        {
            // Counts distinct orders and sums each payment row once.
            var query = " select  count(distinct(Pedido.ID)) as QtdPedidos, sum(Pedido_Pagamento.VlTotal) as ValorTotal from Pedido ";
            query += " 	inner join Pedido_Pagamento on Pedido_Pagamento.ID_Pedido = Pedido.ID ";
            query += " 	inner join Pagamentos on Pagamentos.ID = Pedido_Pagamento.ID_Pagamento ";
            // The window runs from the latest session's opening time to its closing time. If this
            // runs before that session is closed, the closing time is null, BETWEEN matches
            // nothing, and the result is 0 orders with a null sum.
            query += "  where Pedido.DataHora BETWEEN (select caixa.DataHoraAbertura from Caixa order by Caixa.ID DESC limit 1)	and (select caixa.DataHoraFechamento from Caixa order by Caixa.ID DESC limit 1) ";
            // Payment types whose Ignora is not 0 are left out of both the order count and the
            // total, because the filter applies to the joined rows.
            query += " and Pagamentos.Ignora = 0  ";
            var text = query.Replace("\t","");

            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }
            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                var Fechamento = conexao.Query<SomaFechamento>(text).FirstOrDefault();
                return Fechamento;
            }
        }

        public CaixaSQL DadosCaixa(CaixaSQL itens)
        {
            var query = " select caixa.* , ";
            // Correlated subqueries add the opening and closing users' names. Each name is null
            // when no Usuarios row matches, as for the closing user while the session is still
            // open.
            query += " 	(select Nome from Usuarios where ID = IdUsuarioAbertura) as UsuarioAbertura, ";
            query += " 	(select Nome from Usuarios where ID = IdUsuarioFechamento) as UsuarioFechamento ";
            query += " from Caixa  ";
            query += " order by Caixa.ID DESC limit 1 ";

            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                var dadosCaixa = conexao.Query<CaixaSQL>(query).FirstOrDefault();
                return dadosCaixa;
            }
        }

        public List<CaixaSQL> ListaDadosCaixa(CaixaSQL itens) {
            var query = " select ";
            query += "	ID,";
            query += "	VlCaixaAbertura, ";
            query += "	DataHoraAbertura, ";
            query += "	IdUsuarioAbertura, ";
            query += "	DataHoraFechamento, ";
            query += "	VlCaixaFechamento, ";
            query += "	IdUsuarioFechamento ";
            query += " from Caixa ";
            // Sincronizado is set to 0 on opening and again on closing, so a session appears here
            // after each of those events until its flag is changed.
            query += "	where Sincronizado = 0 ";
            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }
            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                var Caixa = conexao.Query<CaixaSQL>(query);
                return Caixa.ToList();
            }
            
        }
    }
}
