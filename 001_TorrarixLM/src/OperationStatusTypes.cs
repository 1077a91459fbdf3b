namespace Torrarix.LM
{
    /// <summary>
    /// This enum represents possible results of a service operation.
    /// </summary>
    public enum OperationStatusTypes
    {
        /// <summary>
        /// Successful result of the operation.
        /// </summary>
        Success,
        /// <summary>
        /// Failed result. Some error occurred.
        /// </summary>
        Failed,
        /// <summary>
        /// Operation was cancelled by the user.
        /// </summary>
        CancelledByUser,
        /// <summary>
        /// Operation aborted.
        /// </summary>
        Aborted
    }
}
