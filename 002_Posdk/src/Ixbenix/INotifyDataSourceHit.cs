namespace Ixbenix
{
    interface INotifyDataSourceHit
    {
        void QueryInProgress(bool inProgress);
    }
}
