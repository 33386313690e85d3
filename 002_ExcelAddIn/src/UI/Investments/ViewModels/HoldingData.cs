/*
 * A display name with its short code, plus two factories that build selection lists from the
 * UIOptions option dictionaries. Each dictionary key becomes a Name, and the short code is read
 * for that key through ExternsionUtil.GetValue. List order follows the dictionary's enumeration
 * order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ExcelAddIn.Utils;
using System.Windows;
using System.Windows.Markup;

namespace ExcelAddIn.UI.Investments.ViewModels
{
    public class HoldingData
    {
        public string shortName { get; set; }
        public string Name { get; set; }

        public static ObservableCollection<HoldingData> GetFundHoldingDataList()
        {
            // Each call builds a new collection, so a caller can add or remove items without
            // affecting other lists.
            ObservableCollection<HoldingData> holdingDataList = new ObservableCollection<HoldingData>();

            Dictionary<string, string> fundHoldingData = UIOptions.GetInstance().GetOption("FundHoldingData");
            foreach (string key in fundHoldingData.Keys)
            {
                holdingDataList.Add(new HoldingData()
                {
                    Name = key,
                    shortName = ExternsionUtil.GetValue(fundHoldingData, key)
                });
            }

            return holdingDataList;
        }

        public static ObservableCollection<HoldingData> GetPortfolioHoldingDataList()
        {
            ObservableCollection<HoldingData> holdingDataList = new ObservableCollection<HoldingData>();

            // Reads the portfolio option key and uses the same mapping as the fund list; only the
            // option name differs.
            Dictionary<string, string> fundHoldingData = UIOptions.GetInstance().GetOption("PortfoliodHoldingData");
            foreach (string key in fundHoldingData.Keys)
            {
                holdingDataList.Add(new HoldingData()
                {
                    Name = key,
                    shortName = ExternsionUtil.GetValue(fundHoldingData, key)
                });
            }

            return holdingDataList;
        }
    }
}
