namespace TodoXaml
{
    /// <summary>
    /// A change to the local list that still has to be synchronized; queued in App.OpQueue.
    /// </summary>
    public class OperationCompleted
    {
    }
}
