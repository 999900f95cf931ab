/*
 * States of a synchronization: not yet done, running, finished or failed.
 */
namespace Almevo.HealthSync.Commons.Synchronization
{
    public enum SyncStatus
    {
        NotSynchronized,
        Synchronizing,
        Synchronized,
        Failed
    }
}
