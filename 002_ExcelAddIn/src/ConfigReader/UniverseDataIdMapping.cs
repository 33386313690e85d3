/*
 * Loads a mapping XML file into per-universe datapoint lookup dictionaries obtained from
 * ExcelDatapoints. The constructor of a single lazily created instance starts the load. Each
 * "univ" element switches three lookup fields to the dictionaries ExcelDatapoints returns for that
 * universe. Each "d" element becomes an ExcelDataPointObj indexed by upper-cased short name, full
 * name and ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MIMICShared;
using ExcelAddIn.DataObject;
using ExcelAddIn.Utils;
using System.Collections.Concurrent;
using static ExcelAddIn.Utils.ExcelDatapoints;
using Utilities;

namespace ExcelAddIn.ConfigReader
{
    public class UniverseDataIdMapping : XmlHandle
    {
        private static UniverseDataIdMapping _instance;

        /// <summary>
        /// Holds the short-name lookup of the universe being read. ReadUniv replaces it for each
        /// "univ" element, so datapoints go to whichever universe was opened last.
        /// </summary>
        private Dictionary<string, List<ExcelDataPointObj>> SNToID =
            new Dictionary<string, List<ExcelDataPointObj>>();
        private Dictionary<string, List<ExcelDataPointObj>> FNToSN =
            new Dictionary<string, List<ExcelDataPointObj>>();
        private Dictionary<string, List<ExcelDataPointObj>> IDToFN =
            new Dictionary<string, List<ExcelDataPointObj>>();

        // add for MultiUniverse
        private Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> _dictSNToDPs =
            new Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>>();
        private Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> _dictFNToDPs =
            new Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>>();
        private Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> _dictIDToDPs =
            new Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>>();

        /// <summary>
        /// Holds the "n" attribute of the open "univ" element, or is empty outside one.
        /// </summary>
        private string currUniv = "";

        private UniverseDataIdMapping()
        {
            FileName = "UniverseDataIdMapping.xml";
            LoadConfiguionFile();
        }
        /// <summary>
        /// The first call builds the instance and triggers the file load in the constructor. Later
        /// calls return that same object.
        /// </summary>
        public static UniverseDataIdMapping GetInstance()
        {
            if (_instance == null)
            {
                _instance = new UniverseDataIdMapping();
            }
            return _instance;
        }
        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "univ":
                    ReadUniv(xr);
                    break;
                case "d":
                    ReadDatapoint(xr);
                    break;
                default:
                    break;
            }
        }
        protected override void EndElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "univ":
                    // Only currUniv is cleared here. The three lookup fields keep referring to
                    // this universe's dictionaries.
                    currUniv = ""; //exit current univ
                    break;
                default:
                    break;
            }
        }
        protected void ReadUniv(XmlReader xr)
        {
            currUniv = xr.GetAttribute("n");
            SNToID = ExcelDatapoints.GetInstance().GetSNToDPs(currUniv);
            FNToSN = ExcelDatapoints.GetInstance().GetFNToDPs(currUniv);
            IDToFN = ExcelDatapoints.GetInstance().GetIDToDPs(currUniv);
        }
        /// <summary>
        /// Upper-cases the key and stores a one-item list holding obj. If the key already exists,
        /// nothing is added, so the first datapoint with a given name or ID wins.
        /// </summary>
        private void GenerateDict(ExcelDataPointObj obj, string key, Dictionary<string, List<ExcelDataPointObj>> dict)
        {
            key = key.ToUpper();
            var newList = new List<ExcelDataPointObj>();
            if (dict.ContainsKey(key))
                return;
            dict.Add(key, newList);
            newList.Add(obj);
        }
        private void ReadDatapoint(XmlReader xr)
        {
            try
            {
                // A missing "i", "n" or "s" attribute, or a non-integer "s", throws here or below
                // and is caught, so that datapoint is skipped.
                string strID = xr.GetAttribute("i").ToUpper();
                string strFullName = xr.GetAttribute("n");
                string strShortName = xr.GetAttribute("sn");
                int iSerie = Int32.Parse(xr.GetAttribute("s"));

                string strValueType = xr.GetAttribute("vtype");

                strID = StringUtil.makeKeyOrVal(strID);
                // If "sn" is absent or empty, the short name falls back to the processed ID. If
                // "vtype" is absent or empty, the value type defaults to TEXT.
                var eDataPoint = new ExcelDataPointObj()
                {
                    ID = strID,
                    FullName = strFullName.Trim(),
                    ShortName = string.IsNullOrEmpty(strShortName) ? strID : strShortName,
                    ValueType = string.IsNullOrEmpty(strValueType) ? TypeUtil.ValueType.TEXT : strValueType,
                    Series = iSerie,
                    Visible = true,
                };
                GenerateDict(eDataPoint, eDataPoint.ShortName, SNToID);
                GenerateDict(eDataPoint, eDataPoint.FullName, FNToSN);
                GenerateDict(eDataPoint, eDataPoint.ID, IDToFN);
               
            }
            catch (Exception ex)
            {
                // Only the message is logged. The datapoint is dropped and the method returns
                // normally.
                Helper.LogInfo(ex.Message);
            }
        }
    }
}
