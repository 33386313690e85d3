using System;
using System.Collections.Generic;
using MIMICShared.Model;

namespace MIMICShared.Services
{
    /// <summary>
    /// Interface specifying how to communicate with the marker data service.
    /// </summary>
    public interface IMarketDataService
    {
        /// <summary>
        /// Asynchronously gets the market data columns.
        /// </summary>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetMarketDataColumns(Action<List<MarketDataColumn>> CompleteCallback);

        /// <summary>
        /// Asynchronously gets the basic form from direct given the search criteria.
        /// </summary>
        /// <param name="guid">guid of the form</param>
        /// <param name="searchString">search critera</param>
        /// <param name="pageSize">number of symbols to read</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetBasicForm(string guid, string searchString, int pageSize, Action<VersionedForm> CompleteCallback);

        /// <summary>
        /// Asynchronously gets the form result from direct.
        /// </summary>
        /// <param name="form">form</param>
        /// <param name="searchString">search critera</param>
        /// <param name="symbols">symbols to read</param>
        /// <param name="rowStart">start process</param>
        /// <param name="pageSize">number of symbols to read</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetResultForForm(VersionedForm form, string searchString, List<string> symbols, int rowStart, int pageSize, Action<ResultSet> CompleteCallback);
    }
}
