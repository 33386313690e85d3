using System;
using MIMICShared.Model;

namespace MIMICShared.Services
{
    /// <summary>
    /// Interface specifying how to communicate with the indicator services.
    /// </summary>
    public interface IIndicatorService
    {
        /// <summary>
        /// Gets the indicator definition using an id that represents
        /// a complex form of the indicator definition.
        /// </summary>
        /// <param name="id">The id of the indicator.</param>
        /// <returns>The indicator definition</returns>
        IndDef get_indicator_info_complex(int id);

        /// <summary>
        /// Asynchronously gets an indicator value.
        /// </summary>
        /// <param name="req">Request information for the query</param>
        /// <param name="CompleteCallback">Callback for the async completion.</param>
        void get_ind_value(indicatorRequest req, Action<IndValue> CompleteCallback);

        /// <summary>
        /// Asynchronously gets an indicator value given the id form/input values.
        /// </summary>
        /// <param name="mdr">The metadata request</param>
        /// <param name="CompleteCallback">Callback for the async completion.</param>
        void get_ind_value_with_id(BLModel<UIProfile> mdr, Action<IndValue> CompleteCallback);
    }
}
