/*
 * Identifies a formula cell by workbook, sheet, row and column, and carries the formula text and
 * parsed parameters. Hash is a SHA-512 of the 'WorkBook?Sheet?Row?Column' text and serves as the
 * key in PositionPack and for range info.
 */
using System;
using ExcelAddIn.Utils;

/// <summary>
/// This class represents a formula position in excel spreadsheet
/// </summary>

namespace ExcelAddIn.FormulaData
{
    public class Position : ICloneable
    {
        public string WorkBook
        {
            set;
            get;
        }

        public string Sheet
        {
            set;
            get;
        }

        public int Row
        {
            set;
            get;
        }

        public int Column
        {
            set;
            get;
        }

        public string formulaString
        {
            set;
            get;
        }
        public string actualParametersString { get; set; }
        public string security { get; set; }
        public string dataPoint { get; set; }

        private string hash = "";

        /// <summary>
        /// Computed on first read and then kept, so later changes to WorkBook, Sheet, Row or Column
        /// do not alter it. Clone copies an already computed value, so a shifted clone of a hashed
        /// position keeps the original's Hash.
        /// </summary>
        public string Hash
        {
            get
            {
                if (string.IsNullOrEmpty(hash))
                {
                    hash = generateKey();
                }
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}?{1}?{2}?{3}", WorkBook, Sheet, Row, Column);
        }

        private string generateKey()
        {
            return SecurityUtils.encodeSHA512(this.ToString(), false);
        }

        #region implement interface
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
