using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Utilities;
using MIMICShared.Model;

namespace MIMICShared.Services
{
    /// <summary>
    /// Interface specifying how to communicate with the rel info services.
    /// </summary>
    public interface IRelInfoService
    {
        /// <summary>
        /// Asynchronously gets the relation path for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetRelPath(string symbol, Action<RelationItem> CompleteCallback);

        /// <summary>
        /// Asynchronously gets lite version of relation information for object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetRelInfoLite(string symbol, Action<RelationItem> CompleteCallback);

        /// <summary>
        /// Synchronously gets RelInfoPacks.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <returns>RelInfo pack from Direct</returns>
        relInfoPack GetRelInfoSync(string symbol, RelInfoRequestData requestData);

        /// <summary>
        /// Synchronously gets RelInfoPacks without description data.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <returns>RelInfo pack from Direct</returns>
        relInfoPack GetRelInfoSyncWoDesc(string symbol, RelInfoRequestData requestData);

        /// <summary>
        /// Asynchronously gets a single RelInfo object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetRelInfo(string symbol, RelInfoRequestData requestData, Action<relInfo> CompleteCallback);

        /// <summary>
        /// Asynchronously gets a single RelInfo object without description data.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetRelInfoWoDesc(string symbol, RelInfoRequestData requestData, Action<relInfo, IRelInfoService> CompleteCallback);

        /// <summary>
        /// Asynchronously gets a single RelInfo objec with description data.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetRelInfoDesc(string symbol, Action<relInfo> CompleteCallback);

        /// <summary>
        /// Asynchronously gets data for the preview window.
        /// </summary>
        /// <param name="symbol">symbol to grab</param>
        /// <param name="column">column to grab</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetDataPreview(string symbol, string column, Action<string, string, ObservableCollection<ColumnData>> CompleteCallback);

        /// <summary>
        /// Asychronously gets a RelInfoPack from Direct
        /// </summary>
        /// <param name="symbolList">List of symbols to ask here for</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <param name="CompleteCallback">Callback for asynchrounous call</param>
        void GetRelPack(HashSet<string> symbolList, RelInfoRequestData requestData, Action<relInfoPack> CompleteCallback);

        /// <summary>
        /// Asynchronously gets a RelInfoPack from Direct
        /// </summary>
        /// <param name="symbolList">List of symbols to ask for here</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <returns>RelInfoPack from Direct</returns>
        Task<relInfoPack> GetRelPackTask(HashSet<string> symbolList, RelInfoRequestData requestData);

        /// <summary>
        /// Synchronously gets param pack from Direct, splitting it into the appropriate batches.
        /// Tries to fit as many symbols per request as possible without hitting URI size limit.
        /// </summary>
        /// <param name="symbolList">List of symbols to ask for here</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <returns>RelInfoPack from Direct</returns>
        relInfoPack GetRelPackSync2(HashSet<string> symbolList, RelInfoRequestData requestData);

        /// <summary>
        /// Gets the length of the url without the query terms.
        /// Used to ensure we are not causing the build up of the url to exceed the maximum request size.
        /// </summary>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <returns>length of default URL</returns>
        int GetLengthOfURLWOSymbol(RelInfoRequestData requestData);

        /// <summary>
        /// Synchronously gets a RelInfoPack from Direct.
        /// </summary>
        /// <param name="symbolList">List of symbol to ask for here</param>
        /// <param name="requestData">RelInfoRequestData to specify query</param>
        /// <returns>RelInfoPack from Direct</returns>
        relInfoPack GetRelPackSync(HashSet<string> symbolList, RelInfoRequestData requestData);

        /// <summary>
        /// Synchronously gets a RelInfoPack from Direct.
        /// </summary>
        /// <param name="symbolList">List of symbols to ask for here</param>
        /// <returns>RelInfoPack from Direct</returns>
        relInfoPack GetRelPackSync(HashSet<string> symbolList);

        /// <summary>
        /// Synchronously gets the relation path for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <returns>relation path</returns>
        string GetRelPathSync(string symbol);

        /// <summary>
        /// Synchronously gets the object description for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <returns>object description</returns>
        string GetRelDescSync(string symbol);

        /// <summary>
        /// Synchronously gets the last value for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">column of object</param>
        /// <param name="valuesback">number of data points</param>
        /// <param name="frequency">frequency of object</param>
        /// <returns>last value</returns>
        object GetRelLastValueSync(string symbol, string column, int valuesback, string frequency);

        /// <summary>
        /// Synchronously gets the last date(s) for an object.
        /// </summary>
        /// <param name="symbol">symbol to grab</param>
        /// <param name="column">column to grab</param>
        /// <param name="valuesback">number of data points</param>
        /// <param name="frequency">frequency of object</param>
        /// <returns>last date(s)</returns>
        object GetRelLastDateSync(string symbol, string column, int valuesback, string frequency);

        /// <summary>
        /// Synchronously gets the expiration value for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">column of object</param>
        /// <param name="maturity">maturity of object</param>
        /// <returns>expiration value</returns>
        object GetRelExpValueSync(string symbol, string column, DateTime maturity);

        /// <summary>
        /// Synchronously gets the expiration date for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="maturity">maturity of object</param>
        /// <returns>expiration date</returns>
        object GetRelExpDateSync(string symbol, DateTime maturity);

        /// <summary>
        /// Synchronously gets the contract size for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <returns>contract size</returns>
        object GetRelContractSizeSync(string symbol);

        /// <summary>
        /// Synchronously gets the currency for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">column of object</param>
        /// <returns>currency</returns>
        string GetRelCurrencySync(string symbol, string column);

        /// <summary>
        /// Synchronously gets the unit for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">column of object</param>
        /// <returns>unit</returns>
        string GetRelUnitSync(string symbol, string column);

        /// <summary>
        /// Synchronously gets the first notice for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="maturity">maturity of object</param>
        /// <returns>first notice</returns>
        object GetRelFirstNoticeSync(string symbol, DateTime maturity);

        /// <summary>
        /// Synchronously gets the column description for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">column of object</param>
        /// <returns>column description</returns>
        string GetRelColumnDescSync(string symbol, string column);

        /// <summary>
        /// Synchronously gets the first date for an object.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">Column of object</param>
        /// <returns>first date</returns>
        object GetRelFirstDateSync(string symbol, string column);

        /// <summary>
        /// Synchronously gets a data point (data at a specific date).
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">Column of object</param>
        /// <param name="date">Date of object</param>
        /// <param name="fillType">fill type of object</param>
        /// <param name="frequency">frequency of object</param>
        /// <returns>data point for a specific date</returns>
        object GetRelDataPointSync(string symbol, string column, DateTime date, string fillType, string frequency);

        /// <summary>
        /// Synchronously gets the converted data point for a specific date.
        /// </summary>
        /// <param name="symbol">Symbol of object</param>
        /// <param name="column">Column of object</param>
        /// <param name="date">Date of object</param>
        /// <param name="fillType">fill type of object</param>
        /// <param name="frequency">frequency of object</param>
        /// <param name="currency">currency of object</param>
        /// <param name="uom">uom of object</param>
        /// <returns>converted data for a specific date</returns>
        object GetRelConvPointSync(string symbol, string column, DateTime date, string fillType, string frequency, string currency, string uom);
    }
}
