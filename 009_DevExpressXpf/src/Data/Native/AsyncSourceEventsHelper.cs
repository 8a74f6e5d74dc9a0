/*
 * Declares two handler-factory interfaces: a sync client with five parameterless methods and an
 * async client with three. Both define GetTotalSummariesHandler and GetUniqueValuesHandler with
 * different return types, so a class that implements both must implement at least one of each pair
 * explicitly.
 */
using System;

namespace DevExpress.Xpf.Data.Native {
	public interface ISyncSourceEventsHelperClient {
		EventHandler<DisposeSourceEventArgs> DisposeSourceHandler();
		EventHandler<CreateSourceEventArgs> CreateSourceHandler();
		EventHandler<GetSummariesEventArgs> GetTotalSummariesHandler();
		EventHandler<GetUniqueValuesEventArgs> GetUniqueValuesHandler();
		EventHandler<UpdateRowEventArgs> UpdateRowHandler();
	}
	public interface IAsyncSourceEventsHelperClient {
		EventHandler<GetSummariesAsyncEventArgs> GetTotalSummariesHandler();
		EventHandler<GetUniqueValuesAsyncEventArgs> GetUniqueValuesHandler();
		EventHandler<UpdateRowAsyncEventArgs> GetUpdateRowHandler();
	}
}
