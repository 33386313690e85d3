/*
 * Composite presentation event that carries a single integer payload from publishers to
 * subscribers.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;

namespace MIMICXLUIFunc.Infrastructure
{
    public class DataRefreshEvent : CompositePresentationEvent<Int32>
    {
    }
}
