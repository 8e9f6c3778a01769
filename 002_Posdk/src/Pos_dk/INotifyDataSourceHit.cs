/*
 * Callback that tells a listener whether a data query is running.
 */
namespace Pos_dk
{
    interface INotifyDataSourceHit
    {
        void QueryInProgress(bool inProgress);
    }
}
