namespace MIMICShared
{
    using Microsoft.Practices.Composite.Presentation.Events;
    
    /// <summary>Schedule refresh</summary>
    public class ScheduleRefresh : CompositePresentationEvent<RefreshIntervalOrTime>
    {
    }
}
