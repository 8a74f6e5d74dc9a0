using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;

namespace QUARANIA.Service
{
    /// <summary>
    /// Reads and writes whole rows of the table named after T (a class of QUARANIA.DAO.Model.Tabelas),
    /// with the connection choice the DAOs make.
    /// </summary>
    public class Repositorio<T> where T : class
    {
        public string ConnectionString = ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();

        private static readonly string Tabela = typeof(T).Name;
        private static readonly string[] Colunas = typeof(T).GetProperties().Select(p => p.Name).Where(n => n != "ID").ToArray();

        private SqliteConnection Conexao()
        {
            var con_st = ConnectionStringDev;
            if (!Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }
            SQLitePCL.Batteries_V2.Init();
            return new SqliteConnection(con_st);
        }

        /// <summary>Rows matching a where clause written by the caller (given SQL, no values).</summary>
        public List<T> Find(string where)
        {
            using (var conexao = Conexao())
                return conexao.Query<T>("select * from " + Tabela + " where " + where).ToList();
        }

        public IEnumerable<T> GetAll()
        {
            using (var conexao = Conexao())
                return conexao.Query<T>("select * from " + Tabela + " order by ID").ToList();
        }

        public T GetById(int ID)
        {
            using (var conexao = Conexao())
                return conexao.Query<T>("select * from " + Tabela + " where ID = @ID", new { ID }).FirstOrDefault();
        }

        public void Update(T item)
        {
            var sets = string.Join(", ", Colunas.Select(c => c + " = @" + c));
            using (var conexao = Conexao())
                conexao.Execute("update " + Tabela + " set " + sets + " where ID = @ID", item);
        }

        /// <summary>Inserts the row; an ID of 0 lets SQLite number it, another ID is kept.</summary>
        public void Insert(T item)
        {
            var query = "insert into " + Tabela + " (ID, " + string.Join(", ", Colunas) + ") values (nullif(@ID, 0), " + string.Join(", ", Colunas.Select(c => "@" + c)) + ")";
            using (var conexao = Conexao())
                conexao.Execute(query, item);
        }
    }
}
