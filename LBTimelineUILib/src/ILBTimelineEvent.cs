namespace LBTimelineUILib
{
    /// <summary>
    /// Event object the timeline control passes to ILBEventListener.OnEvent: Type holds an
    /// ELBTimelineEvent value, Data the event's payload.
    /// </summary>
    public interface ILBTimelineEvent
    {
        int Type { get; }
        object Data { get; }
    }
}
