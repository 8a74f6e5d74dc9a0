/*
 * Brings the SQLite schema in line with an entity class by probing it with selects and adding
 * whatever is missing. Checagem first selects every non-ID property in one query. Only if that
 * query throws does it go property by property: it selects each column alone and, on failure,
 * either creates the table (for ID) or adds the column. The table name is the last dot-separated
 * part of the entity's ToString, so a default type name such as A.B.Pedido maps to table Pedido.
 * Each probe and each repair uses its own connection.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System;
using System.Linq;
using QUARANIA.DAO.Model;

namespace QUARANIA.DAO
{
    public class AtualizacoesBDDAO<TEntity>  where TEntity : class
    {
        public string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = System.Configuration.ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();
        public void Checagem(TEntity t)
        {
            try
            {
                // Selects every property other than ID; any missing column
                // makes this query throw, which starts the per-property repair below.
                var select = String.Join(",", t.GetType().GetProperties().Select(x => x.Name).Where(x => x != "ID"));
                var tabela = t.ToString().Split('.').Last();
                var query = "select " + select + " from " + tabela.ToString();

                var con_st = ConnectionStringDev;
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    con_st = ConnectionString;
                }
                using (var conexao = new SqliteConnection(con_st))
                {
                    Batteries_V2.Init();
                    // The rows are never read; the query only tests that the table and columns
                    // exist.
                    var result = conexao.Query(query);
                }
            }
            catch (Exception ex)
            {
                // flagID records whether the property being probed is ID, so the catch below
                // creates the table rather than adding a column. Which repair runs for a missing
                // table therefore depends on the order in which GetProperties returns the
                // properties.
                var flagID = false;
                foreach (var prop in t.GetType().GetProperties())
                {
                    try
                    {
                        if (prop.Name == "ID")
                        {
                            flagID = true;
                        }
                        else
                        {
                            flagID = false;
                        }
                        var tabela = t.ToString().Split('.').Last();
                        var query = "select " + prop.Name + " from " + tabela.ToString();


                        var con_st = ConnectionStringDev;
                        if (!System.Diagnostics.Debugger.IsAttached)
                        {
                            con_st = ConnectionString;
                        }
                        using (var conexao = new SqliteConnection(con_st))
                        {
                            Batteries_V2.Init();
                            var result = conexao.Query(query);
                        }
                    }
                    catch (Exception exc)
                    {
                        var query_atualiza = "";
                        var tabela = t.ToString().Split('.').Last();
                        if (flagID)
                        {
                            query_atualiza = "CREATE TABLE " + tabela + " (ID INTEGER PRIMARY KEY AUTOINCREMENT)";
                        }
                        else
                        {
                            var tipo = "";
                            // Only an exact Int32 becomes INTEGER. Every other type becomes TEXT,
                            // including int? (whose full name starts with System.Nullable`1),
                            // long, decimal and DateTime.
                            if (prop.PropertyType.FullName == "System.Int32")
                            {
                                tipo = "INTEGER";
                            }
                            else
                            {
                                tipo = "TEXT";
                            }
                            query_atualiza = "ALTER TABLE " + tabela + " ADD COLUMN " + prop.Name + " " + tipo + ";";
                        }

                        /// Connection DEV / Produção
                        var con_st = ConnectionStringDev;
                        if (!System.Diagnostics.Debugger.IsAttached)
                        {
                            con_st = ConnectionString;
                        }
                        // An error from this repair statement is raised inside the catch and is
                        // not caught again, so it leaves Checagem and skips the remaining
                        // properties.
                        using (var conexao = new SqliteConnection(con_st))
                        {
                            Batteries_V2.Init();
                            var result = conexao.Execute(query_atualiza);
                        }
                    }
                }
            }
        }
    }
}
