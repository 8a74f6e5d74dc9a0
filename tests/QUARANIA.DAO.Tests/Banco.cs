/*
 * Base class for the DAO tests. Each instance creates a unique temporary folder and points the
 * process-wide DataDirectory at it, so the DAOs open a database file there; it can also build
 * every table through the program's Checagem. Helpers open direct Dapper connections to the same
 * file for setup and checks, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;
using QUARANIA.DAO;
using QUARANIA.DAO.Model.Tabelas;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUARANIA.DAO.Tests
{
    /// <summary>
    /// Each test gets an empty SQLite file in its own folder; App.config's connection strings
    /// point at |DataDirectory|, which is set here.
    /// </summary>
    public abstract class Banco : IDisposable
    {
        protected readonly string Pasta = Path.Combine(Path.GetTempPath(), "quarania-" + Guid.NewGuid().ToString("N"));
        protected string Arquivo => Path.Combine(Pasta, "quarania.db");

        protected Banco(bool criaEsquema = true)
        {
            Directory.CreateDirectory(Pasta);
            // The trailing separator lets a connection string put the file name straight after
            // |DataDirectory|.
            AppDomain.CurrentDomain.SetData("DataDirectory", Pasta + Path.DirectorySeparatorChar);
            if (criaEsquema) CriaEsquema();
        }

        public static readonly Type[] Tabelas =
        {
            typeof(Ajustes), typeof(Caixa), typeof(Categorias), typeof(Fechamento), typeof(Pagamentos),
            typeof(Pedido), typeof(Pedido_item), typeof(Pedido_Pagamento), typeof(Produtos),
            typeof(ProdutosCategorias), typeof(Usuarios)
        };

        /// <summary>What the program's start does: Checagem for every table class.</summary>
        protected static void CriaEsquema()
        {
            foreach (var t in Tabelas)
            {
                // Closes the generic DAO over each table type by reflection, then calls Checagem
                // with a new empty instance of that type.
                var dao = Activator.CreateInstance(typeof(AtualizacoesBDDAO<>).MakeGenericType(t));
                dao.GetType().GetMethod("Checagem").Invoke(dao, new[] { Activator.CreateInstance(t) });
            }
        }

        /// <summary>
        /// Pooling is off, so closed connections release the file and Dispose can delete the
        /// folder.
        /// </summary>
        protected SqliteConnection Abre() => new SqliteConnection("Data Source=" + Arquivo + ";Pooling=False");

        protected void Executa(string sql, object p = null) { using (var c = Abre()) c.Execute(sql, p); }

        protected T Valor<T>(string sql, object p = null) { using (var c = Abre()) return c.Query<T>(sql, p).FirstOrDefault(); }

        public void Dispose()
        {
            // An IOException leaves the folder behind rather than failing the test.
            try { Directory.Delete(Pasta, true); } catch (IOException) { }
        }
    }
}
