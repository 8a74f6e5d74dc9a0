/*
 * Maintenance operations shared by downloadable local databases: delete, recheck, and an optional
 * build date.
 */
using System;

namespace Metatogger.Data
{
    public interface IMaintainableDatabase
    {
        void DeleteDatabase();
        bool CheckDatabase();
        DateTime? Date { get; }
    }
}
