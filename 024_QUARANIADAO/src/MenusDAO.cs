/*
 * Reads and inserts menu categories stored in the Categorias table. ListarMenusSQL returns every
 * category's ID and name in ID order, and InsereMenus adds one row per list item, carrying each
 * item's external ID along with its name.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System.Collections.Generic;
using System.Linq;
using QUARANIA.DAO.Model;

namespace QUARANIA.DAO
{
    public class MenusDAO
    {

        /// <summary>
        /// Connection DEV / Produção
        /// </summary> 
        public string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = System.Configuration.ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();

        public List<MenusSQL> ListarMenusSQL(MenusSQL itens)
        {
            var query = " Select ";
            query += "      ID,";
            query += "      Nome";
            query += "  From Categorias";
            query += "  Order by ID";

            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                // Only ID and Nome are selected, so every other MenusSQL property keeps its
                // default value.
                var Menus = conexao.Query<MenusSQL>(query);
                return Menus.ToList();
            }
        }

        public void InsereMenus(List<MenusSQL> itens)
        {
            // Each item gets its own connection and statement with no shared transaction, so an
            // error partway leaves the earlier categories inserted. An empty list inserts nothing.
            foreach (var i in itens)
            {
                var query = " insert into Categorias ";
                query += "      (Nome, ID_Externo)   ";
                query += "      values  ";
                query += "      (@Nome, @ID_Externo) ";

                var con_st = ConnectionStringDev;
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    con_st = ConnectionString;
                }



                using (var conexao = new SqliteConnection(con_st))
                {
                    Batteries_V2.Init();
                    var result = conexao.Execute(query, new { i.Nome, i.ID_Externo });
                }
            }
        }
    }
}
