namespace Pos_dk.Helper
{
    /// <summary>
    /// Mainly to catch what state object we are going to switch to.
    /// </summary>
    public interface ISwitchable
    {
        void UtilizeState(object state);
    }
}
