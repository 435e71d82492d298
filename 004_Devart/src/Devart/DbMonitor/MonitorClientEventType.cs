/*
 * Numbers client event kinds for database monitoring, consecutively from 0 to 16, covering
 * application start and finish, connection, transaction, statement, object and pool events.
 */
namespace Devart.DbMonitor
{
    internal enum MonitorClientEventType
    {
        AppStarted = 0,
        AppFinished = 1,
        Connect = 2,
        Disconnect = 3,
        BeginTransaction = 4,
        Commit = 5,
        Rollback = 6,
        Savepoint = 7,
        Prepare = 8,
        Unprepare = 9,
        Execute = 10,
        Fetch = 11,
        Blob = 12,
        ObjectCreate = 13,
        ObjectDestroy = 14,
        ConnectionPool = 15,
        Misc = 16
    }
}
