using System;
using NetOffice.ExcelApi;
using MIMICShared.Converter;

namespace MIMICShared.Model
{
    /// <summary>
    /// Interface for BL function
    /// </summary>
    /// <typeparam name="T">return value</typeparam>
    public interface IBLModel<T>
    {
        /// <summary>
        /// Invoke the function
        /// </summary>
        /// <returns>The invocation result</returns>
        BLInvokeResult Invoke();
        
        /// <summary>
        /// Invoke the function asynchronously
        /// </summary>
        /// <returns>The invocation result</returns>
        BLInvokeResult InvokeAsync();

        /// <summary>
        /// Cancel the query, return the object with cell value updated to '#Fail'
        /// </summary>
        /// <returns>Object with cell value update to '#Fail'</returns>
        BLInvokeResult InvokeDefault();

        /// <summary>
        /// Update the native excel cell
        /// </summary>
        /// <param name="res">function invoke result</param>
        void UpdateResult(BLInvokeResult res);
    }
}
