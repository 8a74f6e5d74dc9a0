using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Core.Findings;

namespace Priretia.MigrationAssistant.Core.Tasks
{
    /// <summary>
    /// Klasa bazowa zadania z typowanymi parametrami.
    /// </summary>
    public abstract class MigrationTaskBase<TParams> : IParameterizedTask<TParams>, IMigrationTask
        where TParams : ITaskParameters, new()
    {
        /// <summary>
        /// Cached per type inside TaskDescriptor.Dla, so repeated access costs a dictionary lookup,
        /// not reflection.
        /// </summary>
        public TaskDescriptor Descriptor => TaskDescriptor.Dla(GetType());

        public Task<AnalysisResult> AnalyzeAsync(ITaskContext ctx, CancellationToken ct)
        {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            // Parameters are resolved before analysis so a type mismatch throws before any task
            // code runs.
            return AnalyzeAsync(ctx, Parametry(ctx), ct);
        }

        public Task<ExecutionResult> ExecuteAsync(
            ITaskContext ctx, IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
        {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            if (zatwierdzone == null) throw new ArgumentNullException(nameof(zatwierdzone));
            // Wykonanie bez żadnego zasobu zapisu to błąd zadania, który ma paść natychmiast i wprost.
            if (!Descriptor.Zapisuje)
                throw new InvalidOperationException(
                    $"Zadanie {Descriptor.Id} nie zadeklarowało zasobu zapisu (TaskResources.{nameof(TaskResources.SqlWrite)} " +
                    $"ani TaskResources.{nameof(TaskResources.Sfera)}) — nie ma czym wykonać zmian.");
            // The write-resource check above runs before parameters are resolved, so a report-only
            // task fails on that first.
            return ExecuteAsync(ctx, Parametry(ctx), zatwierdzone, ct);
        }

        protected abstract Task<AnalysisResult> AnalyzeAsync(
            ITaskContext ctx, TParams p, CancellationToken ct);

        /// <summary>
        /// Faza zmian — tylko dla zadania, które zadeklarowało <see cref="TaskResources.SqlWrite"/> albo <see cref="TaskResources.Sfera"/>.
        /// </summary>
        /// <param name="zatwierdzone">Tylko te rekordy, na których operator kliknął "zatwierdź zaznaczone". Zadanie nie ma prawa ruszyć niczego poza tą listą.</param>
        protected virtual Task<ExecutionResult> ExecuteAsync(
            ITaskContext ctx, TParams p, IReadOnlyList<Finding> zatwierdzone, CancellationToken ct)
            => throw new NotSupportedException($"Zadanie {Descriptor.Id} jest raportem — nie ma fazy wykonania.");

        /// <summary>
        /// A null in the context means the task runs with a fresh TParams, which the new()
        /// constraint guarantees can be built.
        /// </summary>
        private TParams Parametry(ITaskContext ctx)
        {
            if (ctx.Parametry == null) return new TParams();
            if (ctx.Parametry is TParams typed) return typed;
            // Any other parameter type is a wiring error, so this throws instead of quietly
            // falling back to defaults.
            throw new InvalidOperationException(
                $"Zadanie {Descriptor.Id} oczekuje parametrów typu {typeof(TParams).Name}, " +
                $"a kontekst przyniósł {ctx.Parametry.GetType().Name}.");
        }
    }
}
