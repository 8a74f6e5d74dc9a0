/*
 * Reads and writes the two font settings kept in the Ajustes table, which is expected to hold a
 * single settings row. Each method picks the development connection string while a debugger is
 * attached and the production one otherwise, and opens its own SQLite connection. GravaFonts takes
 * two steps: it looks up that row's ID on one connection, then updates the row by that ID on a
 * second.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System.Linq;
using QUARANIA.DAO.Model;

namespace QUARANIA.DAO
{
    public class AjustesDAO
    {
        /// <summary>
        /// Connection DEV / Produção
        /// </summary>
        public string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["conexao"].ToString();
        /// <summary>
        /// Both strings are read from the config file when the object is created; if an entry is
        /// missing, ToString is called on null and construction throws.
        /// </summary>
        public string ConnectionStringDev = System.Configuration.ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();
        public AjustesIniciaisSQL RetornaFonts(AjustesIniciaisSQL itens)
        {

            var query = " select   ";
            query += " 	  FontProdutos,";
            query += " 	  FontPagamento";
            query += " from Ajustes";

            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }


            using (var conexao = new SqliteConnection(con_st))
            {
                // Batteries_V2.Init sets up the SQLite native provider before the connection is
                // used, and runs again on every call.
                Batteries_V2.Init();
                // Only the first row is taken; an empty Ajustes table gives null.
                var FirstFonts = conexao.Query<AjustesIniciaisSQL>(query).FirstOrDefault();
                return FirstFonts;
            }
        }
        public void GravaFonts(AjustesIniciaisSQL itens)
        {
            var query = " select ID  ";
            query += " from Ajustes";
            int ID = 0;
            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                // With no row in Ajustes, ID stays 0 and the update below matches nothing, so the
                // fonts are not saved.
                ID = conexao.Query<int>(query).FirstOrDefault();
            }

            query = " update Ajustes set FontProdutos = @FontProdutos, FontPagamento = @FontPagamento where ID = @ID ";
            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                ID = conexao.Execute(query, new { itens.FontProdutos, itens.FontPagamento, ID });
            }
        }
    }
}
