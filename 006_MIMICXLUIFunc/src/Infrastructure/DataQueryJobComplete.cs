/*
 * Composite presentation event whose publishers pass a DataRequestResponse payload to their
 * subscribers.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using MIMICShared.Model;

namespace MIMICXLUIFunc.Infrastructure
{
    internal class DataQueryJobComplete : CompositePresentationEvent<MIMICShared.Model.DataRequestResponse>
    {
    }
}
