using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Findings;
using Dapper;

namespace Priretia.MigrationAssistant.Data
{
    /// <summary>
    /// Sesja do Symfonii GT, która podaje <see cref="TylkoOdczyt"/> (R1).
    /// Granica bezpieczeństwa jest w <see cref="ExecuteAsync"/>:
    /// zapis nie istnieje w sesji tylko do odczytu, a w sesji zapisu nie istnieje
    /// bez <see cref="UndoScript"/> (R4).
    /// </summary>
    public sealed class GtSqlSession : IGtSqlSession
    {
        /// <summary>
        /// A session holds one connection string and opens a fresh connection per call, so no
        /// connection outlives a single query or write.
        /// </summary>
        private readonly string _connectionString;
        private readonly UndoScript? _undo;
        private readonly ITaskLogger? _log;

        public GtSqlSession(string connectionString, bool tylkoOdczyt, string baza, UndoScript? undo = null, ITaskLogger? log = null)
        {
            if (string.IsNullOrWhiteSpace(connectionString)) throw new ArgumentException("Brak connection stringa.", nameof(connectionString));
            _connectionString = connectionString;
            _undo = undo;
            _log = log;
            TylkoOdczyt = tylkoOdczyt;
            Baza = baza;
        }

        public bool TylkoOdczyt { get; }
        public string Baza { get; }

        public async Task<IReadOnlyList<T>> QueryAsync<T>(string sql, object? parametry, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(sql)) throw new ArgumentException("Puste zapytanie.", nameof(sql));
            using var con = new SqlConnection(_connectionString);
            await con.OpenAsync(ct).ConfigureAwait(false);
            // Results are materialised with ToArray before the connection is disposed, so callers
            // never enumerate over a closed connection. The 600-second timeout applies to every
            // query.
            var wynik = await con.QueryAsync<T>(new CommandDefinition(sql, parametry, commandTimeout: 600, cancellationToken: ct)).ConfigureAwait(false);
            return wynik.ToArray();
        }

        public async Task<IReadOnlyList<IDictionary<string, object?>>> QueryRowsAsync(string sql, object? parametry, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(sql)) throw new ArgumentException("Puste zapytanie.", nameof(sql));
            using var con = new SqlConnection(_connectionString);
            await con.OpenAsync(ct).ConfigureAwait(false);
            var wynik = await con.QueryAsync<object>(new CommandDefinition(sql, parametry, commandTimeout: 600, cancellationToken: ct)).ConfigureAwait(false);
            // Dapper returns untyped rows as dictionary-compatible objects; OfType keeps only
            // those, so rows of any other shape are silently dropped.
            return wynik.OfType<IDictionary<string, object?>>().ToArray();
        }

        public async Task<T> ScalarAsync<T>(string sql, object? parametry, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(sql)) throw new ArgumentException("Puste zapytanie.", nameof(sql));
            using var con = new SqlConnection(_connectionString);
            await con.OpenAsync(ct).ConfigureAwait(false);
            return await con.ExecuteScalarAsync<T>(new CommandDefinition(sql, parametry, commandTimeout: 600, cancellationToken: ct)).ConfigureAwait(false);
        }

        /// <summary>
        /// Jedyny punkt, który zmienia stan Symfonii — i wyłącznie sesja zapisu.
        /// Każdy zapis musi nieść odwrotność: bez niej nie da się go cofnąć (R4).
        /// </summary>
        public async Task<int> ExecuteAsync(SqlWrite zapis, CancellationToken ct)
        {
            if (zapis is null) throw new ArgumentNullException(nameof(zapis));
            // The read-only check comes before the undo check, so an analysis session is rejected
            // on R1 even when it was given an undo script.
            if (TylkoOdczyt) throw new InvalidOperationException($"Sesja analizy jest tylko do odczytu (R1) — zapis '{zapis.Opis ?? "bez opisu"}' został odrzucony.");
            if (_undo is null) throw new InvalidOperationException("Sesja zapisu nie ma skryptu cofającego (R4) — zapis został odrzucony.");

            using var con = new SqlConnection(_connectionString);
            await con.OpenAsync(ct).ConfigureAwait(false);

            // Transakcja, nie auto-commit. Rollback, gdyby zapis zakończył się
            // połowicznie.
            using var tr = con.BeginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // Holds the affected row count returned by the command.
                var dziesiatki = await con.ExecuteAsync(
                    new CommandDefinition(zapis.Sql, zapis.Parametry, transaction: tr, commandTimeout: 600, cancellationToken: ct)).ConfigureAwait(false);
                // Skrypt dopisuje się dopiero po skutecznym zapisie — nie ma
                // sygnału bez instrukcji do jego usunięcia.
                _undo.Dopisz(zapis.UndoSql);
                // The description line is optional; with an empty Opis only the undo SQL is
                // appended.
                if (!string.IsNullOrEmpty(zapis.Opis)) _undo.DopiszKomentarz($"{zapis.Opis} ({dziesiatki} wierszy)");
                // Commit comes after the undo script holds the reversal, so a failed append rolls
                // the write back instead of leaving a change with no reversal recorded.
                tr.Commit();
                return dziesiatki;
            }
            catch (Exception ex)
            {
                // A failed rollback is only logged, so the original exception is the one rethrown.
                try { tr.Rollback(); }
                catch (Exception exRb) { _log?.Err($"Wycofanie transakcji nie udało się: {exRb.Message}"); }
                _log?.Err($"Zapis '{zapis.Opis ?? zapis.Sql}' nie udał się: {ex.Message}");
                throw;
            }
        }

    }
}
