/*
 * View contract that shows a maintenance message with optional progress and checks the database
 * version.
 */
using System.Threading.Tasks;

namespace Metatogger.Backstage;

public interface IDatabaseMaintenanceView
{
    void ReportsDatabaseMaintenanceMessage(DatabaseMaintenanceMessage message, double percent = -1);
    Task CheckDatabaseVersionAsync();
}
