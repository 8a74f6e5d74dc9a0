/*
 * Checks a login and password pair against the local Usuarios table. It returns the matching
 * user's ID, Nome and IdRemoto, or null when no row matches, using the same dev/production
 * connection choice as SincronizacaoDAO.
 */
using System.Configuration;
using System.Diagnostics;
using System.Linq;

using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using QUARANIA.DAO.Model;

namespace QUARANIA.DAO
{
    public class UsuarioDAO
    {
        public string ConnectionString = ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();

        /// <summary>
        /// Both values go in as parameters and are compared by plain equality. The returned
        /// object's login and senha stay null because the query does not select them. A null itens
        /// throws before any query runs.
        /// </summary>
        public UsuariosSQL Login(UsuariosSQL itens)
        {
            string consultaSQL = "   select ID,    ";
            consultaSQL += "           Nome,    ";
            consultaSQL += "           IdRemoto ";
            consultaSQL += "      from Usuarios ";
            consultaSQL += "  where 1 = 1       ";


            consultaSQL = consultaSQL + " and login = @login";
            consultaSQL = consultaSQL + " and senha = @senha";

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }


            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();
                
                var retorno = conn.Query<UsuariosSQL>(consultaSQL, new { login = itens.login, senha = itens.senha }).FirstOrDefault();

                return retorno;
            }

        }
    }
}
