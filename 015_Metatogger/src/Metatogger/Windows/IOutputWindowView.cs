/*
 * View contract for the output window: current tag, background process start, stop and progress,
 * and saving and loading data grid settings.
 */
using Metatogger.Data;

namespace Metatogger.Windows
{
	public interface IOutputWindowView
	{
		string GetCurrentTag();
		void ReportsBackgroundProgress(int percent);
		void StartBackgroundProcess(OperationProcess process);
		void StopBackgroundProcess(OperationProcess process);
		void LoadDataGridSettings(WorkspaceSettings ws);
		ColumnSettings[] SaveDataGridSettings();
		bool IsGroupedBySimilarity { get; }
	}
}
