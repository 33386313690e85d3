using System;
using MIMICShared.Model;

namespace MIMICShared.Services
{
    /// <summary>
    /// Interface specifying how to communicate with the unit services.
    /// </summary>
    public interface IUnitService
    {
        /// <summary>
        /// Asynchronously gets a unit value.
        /// </summary>
        /// <param name="req">Request information for the query</param>
        /// <param name="onSuccess">Callback for the async completion.</param>
        /// <param name="onFailure">Callback for a failed call.</param>
        void get_unit_value(unitRequest req, Action<UnitValue> onSuccess, Action<Exception> onFailure);
    }
}
