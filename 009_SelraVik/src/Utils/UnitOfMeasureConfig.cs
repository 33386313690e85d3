/*
 * Loads unit-of-measure definitions from an XML file into one shared instance and resolves unit
 * aliases to unit names. Each "type" element selects a category and opens a new group in opts.
 * Each following "l" element adds a unit to that group and records its aliases in alias2NameDict
 * and its category in name2TypeDict. GetAllUnits flattens the groups, while GetRealName and
 * NeedConversion use the alias map to compare a unit given by alias with one given by name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SelraVik.Models;
using MIMICShared;

namespace SelraVik.Utils
{
    public class UnitOfMeasureConfig : ExcelAddIn.Utils.XmlHandle
    {
        private static readonly string MASSWEIGHT_TYPE_NAME = "Mass/Weight";
        private static readonly string VOLUME_TYPE_NAME = "Volume";
        private static readonly string ENERGY_TYPE_NAME = "Energy";
        private static readonly string POWER_TYPE_NAME = "Power";
        public static readonly string DUMMY_TYPE_NAME = "Dummy";
        private static UnitOfMeasureConfig _instance = null;

        /// <summary>
        /// Category of the most recent "type" element; units read afterwards are filed under it.
        /// </summary>
        private UnitOfMeasureType type;

        private Dictionary<string, UnitOfMeasureObj> tmpGroup = new Dictionary<string, UnitOfMeasureObj>();

        /// <summary>
        /// key = alias i.e F, CB, BBL; value = name i.e US GALLON, CUBIC BARREL
        /// </summary>
        private Dictionary<string, string> alias2NameDict = new Dictionary<string, string>();

        /// <summary>
        /// Key is unit name, value is the type of the unit.
        /// </summary>
        private Dictionary<string, UnitOfMeasureType> name2TypeDict = new Dictionary<string, UnitOfMeasureType>();

        private Dictionary<UnitOfMeasureType, Dictionary<string, UnitOfMeasureObj>> opts = new Dictionary<UnitOfMeasureType, Dictionary<string, UnitOfMeasureObj>>();

        private UnitOfMeasureConfig() : base()
        {
            this.FileName = "UnitOfMeasure.xml";
            this.LoadConfiguionFile();
        }

        public static UnitOfMeasureConfig GetInstance()
        {
            if (_instance == null)
            {
                _instance = new UnitOfMeasureConfig();
            }
            return _instance;
        }

        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "type":
                    this.GetGroup(xr);
                    break;
                case "l":
                    this.ReadXMLOption(xr); //nested
                    break;
                default:
                    break;
            }
        }

        protected override void EndElement(XmlReader xr)
        {
        }

        private void GetGroup(XmlReader xr)

        {
            try
            {
                var typeName = xr.GetAttribute("i");
                // Category names match case-insensitively; a blank or unrecognised name becomes
                // DUMMY.
                this.type = GetType(typeName);

                // The group is swapped in before Add. If Add then throws because the category is
                // already present, such as a second unrecognised name mapping to DUMMY, the error
                // is logged. The units that follow go into a group GetAllUnits never sees, though
                // their aliases are still registered.
                this.tmpGroup = new Dictionary<string, UnitOfMeasureObj>();
                this.opts.Add(this.type, this.tmpGroup);
            }
            catch (Exception exp)
            {
                Helper.LogError($"Type attribute not found, e={exp.Message}");
            }
        }

        private static UnitOfMeasureType GetType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return UnitOfMeasureType.DUMMY;
            }
            UnitOfMeasureType result = UnitOfMeasureType.DUMMY;
            if (typeName.Equals(MASSWEIGHT_TYPE_NAME, StringComparison.CurrentCultureIgnoreCase))
            {
                result = UnitOfMeasureType.MASSWEIGHT;
            }
            else if (typeName.Equals(VOLUME_TYPE_NAME, StringComparison.CurrentCultureIgnoreCase))
            {
                result = UnitOfMeasureType.VOLUME;
            }
            else if (typeName.Equals(ENERGY_TYPE_NAME, StringComparison.CurrentCultureIgnoreCase))
            {
                result = UnitOfMeasureType.ENERGY;
            }
            else if (typeName.Equals(POWER_TYPE_NAME, StringComparison.CurrentCultureIgnoreCase))
            {
                result = UnitOfMeasureType.POWER;
            }
            return result;
        }

        private void ReadXMLOption(XmlReader xr)
        {
            var name = xr.GetAttribute("i");
            if (string.IsNullOrWhiteSpace(name))
            {
                name = string.Empty;
            }
            else
            {
                name = name.Trim().ToUpper();
            }

            var desc = xr.GetAttribute("desc");
            if (string.IsNullOrWhiteSpace(desc))
            {
                desc = string.Empty;
            }
            else
            {
                desc = desc.Trim();
            }

            var alias = xr.GetAttribute("alias");
            if (string.IsNullOrWhiteSpace(alias))
            {
                alias = string.Empty;
            }
            // An empty alias attribute splits into one empty string, so the set holds "" and the
            // alias map gets an empty key pointing to this unit; each later unit without aliases
            // overwrites it.
            var aliasArray = alias.Split(new char[] { ',' });

            var aliasSet = new HashSet<string>();
            foreach(string aStr in aliasArray)
            {
                aliasSet.Add(aStr.Trim().ToUpper());
            }

            var aOption = new UnitOfMeasureObj()
            {
                Name = name,
                Type = this.type.ToString(),
                Description = desc,
                Aliases = aliasSet
            };
            // A unit name repeated inside the same group makes Dictionary.Add throw, and nothing
            // here catches it.
            this.tmpGroup.Add(name, aOption);

            foreach (var aAlias in aliasSet)
            {
                // Assigning through the indexer lets a later unit take over an alias already used
                // by an earlier one instead of throwing.
                this.alias2NameDict[aAlias] = name;
            }

            this.name2TypeDict[name] = this.type;
        }

        public List<UnitOfMeasureObj> GetAllUnits()
        {
            var result = new List<UnitOfMeasureObj>();

            foreach (var aOptKV in this.opts)
            {
                if (aOptKV.Value != null)
                {
                    foreach (var aUnitKV in aOptKV.Value)
                    {
                        result.Add(aUnitKV.Value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Blank input comes back unchanged. Anything else comes back trimmed and upper-cased, or
        /// replaced by the unit name when it is a known alias.
        /// </summary>
        public string GetRealName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
            name = name.Trim().ToUpper();
            if (this.alias2NameDict.ContainsKey(name))
            {
                name = this.alias2NameDict[name];
            }
            return name;
        }

        /// <summary>
        /// Only metaData goes through the alias map, and data is compared as given, ignoring case.
        /// If alias X maps to unit name Y, ("x", "y") needs no conversion but ("x", "x") does. A
        /// blank value on either side returns false.
        /// </summary>
        public bool NeedConversion(string metaData, string data)
        {
            if (string.IsNullOrWhiteSpace(metaData) || string.IsNullOrWhiteSpace(data))
            {
                return false;
            }
            metaData = metaData.Trim().ToUpper();
            if (this.alias2NameDict.ContainsKey(metaData))
            {
                metaData = this.alias2NameDict[metaData];
            }
            data = data.Trim();
            return !metaData.Equals(data, StringComparison.CurrentCultureIgnoreCase);
        }

    }
}
