namespace EVLENO.Domain.ContentControl.Word
{
    /// <summary>
    /// Classes implementing IRepositoryObserver are notified when a RepositoryStateNotifiable object
    /// notifies them of a change in state.
    /// </summary>
    public interface IRepositoryObserver
    {
        /// <summary>
        /// The entry point for an objects notification of a state change. This function is called by RepositoryStateNotifiable
        /// objects to notify all IRepositoryObservers of a change in state.
        /// </summary>
        void UpdateState();
    }
}
