/*
 * Builds the two-item list box that chooses whether an extra DST value is shown as an extra row or
 * an extra column, and preselects an item from a boolean. The same label array is passed as both
 * the display and the value list, so a selected value is its label text. Callers compare that text
 * against the public row constant.
 */
using MIMICShared;
using SelraVik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.ViewModels
{
    public class DisplayExtraDSTType : ListboxBase
    {
        public static readonly String DISPLAY_EXTRA_DST_TYPE_ROW = "Extra Row";
        private static readonly String DISPLAY_EXTRA_DST_TYPE_COLUMN = "Extra Column";

        public DisplayExtraDSTType(string optionName, bool displayDSTValuebyRow, DevExpress.Mvvm.ViewModelBase parentPanel = null)
            : base(optionName, 0, parentPanel)
        {
            SetInitialDisplayExtraDSTType(displayDSTValuebyRow);
        }


        /// <summary>
        /// Index 0 is the row label and index 1 the column label, so true picks the row option. Any
        /// exception is logged and not rethrown, so construction still completes.
        /// </summary>
        public void SetInitialDisplayExtraDSTType(bool displayDSTValuebyRow)
        {
            try
            {
                List<String> optionValuesTimeType = new List<String>();
                optionValuesTimeType.Add(DISPLAY_EXTRA_DST_TYPE_ROW);
                optionValuesTimeType.Add(DISPLAY_EXTRA_DST_TYPE_COLUMN);
                if (displayDSTValuebyRow)
                {
                    initOptionBase(optionValuesTimeType.ToArray(), optionValuesTimeType.ToArray(), 0);
                }
                else
                {
                    initOptionBase(optionValuesTimeType.ToArray(), optionValuesTimeType.ToArray(), 1);
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(String.Format("Failed to get the time zone list, error={0}", e.Message));
            }
        }

        /// <summary>
        /// Nothing happens when the selection changes here; the owning settings view model reads
        /// the choice when it saves.
        /// </summary>
        public override void OnChangeRecallParentFunction(ListOptionItem para)
        {
        }
    }
}
