/*
 * A serializable description of one worksheet data point: its id, names, frequency, return type,
 * value type and a bag of extra attributes. The attribute string is parsed into that bag, and its
 * FREQ and RTYPE entries are then pushed into the typed Freq and ReturnType fields. Parse failures
 * are logged and the object keeps its earlier values. Static comparers and ToString support
 * sorting and display of lists of these objects.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities;
using System;
using ExcelAddIn.Utils;
using MIMICShared;

namespace ExcelAddIn.DataObject
{
    [Serializable()]
    public class ExcelDataPointObj
    {
        /// <summary>
        /// Kept trimmed and upper-cased by the ID setter; starts empty rather than null.
        /// </summary>
        private string id = "";
        public int FsId = 0;
        public int Series = DPType.CURRENT;
        public IXTEVIKFreq Freq = IXTEVIKFreq.CURRENT;
        public RetType ReturnType = RetType.MTR;
        public string ValueType = TypeUtil.ValueType.TEXT;
        public string ReturnIndex = null;
        /// <summary>
        /// Keys added by setAdditionalAttr are upper-cased; the AdditionalAttrs setter can swap in
        /// a whole dictionary.
        /// </summary>
        public Dictionary<string, string> _additionalAttrs = new Dictionary<string, string>();

        public ExcelDataPointObj() { }

        /// <summary>
        /// Copies every field and property; the attribute dictionary is rebuilt as a new one, so
        /// adding or removing attributes on the copy leaves the source's set unchanged.
        /// </summary>
        public ExcelDataPointObj(ExcelDataPointObj obj)
        {
            this.financial = obj.financial;
            this.Freq = obj.Freq;
            this.FsId = obj.FsId;
            this.FullName = obj.FullName;
            this.id = obj.id;
            this.ReturnIndex = obj.ReturnIndex;
            this.ReturnType = obj.ReturnType;
            this.Series = obj.Series;
            this.ShortName = obj.ShortName;
            this.splitAdjusted = obj.splitAdjusted;
            this.ValueType = obj.ValueType;
            this.Visible = obj.Visible;
            this._additionalAttrs = obj._additionalAttrs.ToDictionary(o => o.Key, o => o.Value);
        }

        public string ID
        {
            get { return id; }
            // " ab12 " becomes "AB12"; a null value throws here, so callers must pass a string.
            set { id = value.Trim().ToUpper(); }
        }

        public string FullName { get; set; }

        public string ShortName { get; set; }

        public bool splitAdjusted { get; set; }

        public bool financial { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// The text is upper-cased before Enum.Parse, so "mtr" selects MTR; null is ignored, and an
        /// unknown name is logged while ReturnType keeps its old value.
        /// </summary>
        public void setReturnType(string type)
        {
            if (type == null) { return; }
            try
            {
                ReturnType = (RetType)Enum.Parse(typeof(RetType), type.ToUpper());
            }
            catch (Exception e)
            {
                Helper.LogError(e.Message);
            }
        }
        /// <summary>
        /// Null is ignored; if StringUtil.getFinancialFreq throws, the error is logged and Freq
        /// keeps its old value.
        /// </summary>
        public void setFreq(string freqStr)
        {
            if (freqStr == null) { return; }
            try
            {
                Freq = StringUtil.getFinancialFreq(freqStr);
            }
            catch (Exception e)
            {
                Helper.LogError(e.Message);
            }
        }

        public Dictionary<string, string> AdditionalAttrs
        {
            get { return _additionalAttrs; }
            set { _additionalAttrs = value; }
        }

        /// <summary>
        /// Keys are stored upper-cased by setAdditionalAttr, so look them up in upper case.
        /// </summary>
        public string getAdditionalAttr(string attrName)
        {
            return ExternsionUtil.GetValue(_additionalAttrs, attrName);
        }

        /// <summary>
        /// Parses "KEY=VALUE,KEY=VALUE" with keys and values upper-cased, and keeps only keys known
        /// to IXTEVIKParam. A pair missing "=" or a repeated key throws, which stops parsing; pairs
        /// already added remain. After parsing, FREQ and RTYPE are applied to Freq and ReturnType.
        /// </summary>
        public void setAdditionalAttr(string strAdditionalAttr)
        {
            if (strAdditionalAttr == null) { return; }
            try
            {
                var attrs = strAdditionalAttr.Split(new char[] { ',' });
                foreach (var attr in attrs)
                {
                    var attri = attr.Split(new char[] { '=' });
                    var key = attri[0].Trim().ToUpper();
                    var value = attri[1].Trim().ToUpper(); //Hack: we always get it as upper
                    // Keys unknown to IXTEVIKParam are dropped without logging.
                    if (IXTEVIKParam.containsIgnoreCase(key))
                    {
                        _additionalAttrs.Add(key, value);
                    }
                }
                // Runs only when every pair parsed; after an earlier throw, Freq and ReturnType
                // stay unchanged even if FREQ or RTYPE was already added.
                this.setFreq(ExternsionUtil.GetValue(_additionalAttrs, "FREQ"));
                this.setReturnType(ExternsionUtil.GetValue(_additionalAttrs, "RTYPE"));
            }
            catch (Exception e)
            {
                Helper.LogError(e.Message);
            }
        }

        /// <summary>
        /// Case-insensitive, so "beta" and "Beta" compare equal; a null name sorts before any
        /// non-null one. Fits List.Sort as a Comparison.
        /// </summary>
        public static int CompareShortName(ExcelDataPointObj a, ExcelDataPointObj b)
        {
            return string.Compare(a.ShortName, b.ShortName, true);
        }

        public static int CompareFullName(ExcelDataPointObj a, ExcelDataPointObj b)
        {
            return string.Compare(a.FullName, b.FullName, true);
        }

        /// <summary>
        /// A point with short name "NAV", full name "Net Asset Value" and id "X1" prints as
        /// "NAV|Net Asset Value[X1]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}|{1}[{2}]", this.ShortName, this.FullName, this.ID);
        }
    }
}
