using System;
using NetOffice.ExcelApi;

namespace MIMICShared.Model
{
    /// <summary>
    /// Data building classs interface
    /// </summary>
    public interface IDataRequest
    {
        /// <summary>
        /// Gets or sets the callback delegate.
        /// </summary>
        Action<int> MetacompleteCallBack { get; set; }

        /// <summary>
        /// Parse function recipe.
        /// </summary>
        void ParseFunction();

        /// <summary>
        /// Build MetaData
        /// </summary>
        void BuildMetaData();

        /// <summary>
        /// Build MetaData Synchronously
        /// </summary>
        void BuildMetaDataSync();

        /// <summary>
        /// Build URL string
        /// </summary>
        /// <returns></returns>
        string BuildQueryString();

        /// <summary>
        /// Gets or Sets Error Message.
        /// </summary>
        string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the request is created
        /// due to a click or a refresh.
        /// </summary>
        bool IsRefreshFormula { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the refresh button is clicked.
        /// </summary>
        bool IsRefreshClicked { get; set; }

        /// <summary>
        /// Gets or sets the sheet name.
        /// </summary>
        string SheetName { get; set; }

        /// <summary>
        /// Gets or sets the address of the cell.
        /// </summary>
        string CellAddress { get; set; }

        /// <summary>
        /// Gets the formula cell.
        /// </summary>
        Range FormulaCell { get; }

        /// <summary>
        /// Gets or sets the sheet containing the formula.
        /// </summary>
        Worksheet CurrentSheet { get; set; }

        /// <summary>
        /// Gets the function currently being processed.
        /// </summary>
        Utilities.AddinConstants.Functions WhatFunction { get; }

        /// <summary>
        /// Gets or sets the original string for the formula.
        /// </summary>
        string OriginalFormulaString { get; set; }
    }
}
