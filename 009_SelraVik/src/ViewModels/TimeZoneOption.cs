/*
 * A list option for choosing a time zone. It fills itself from the UI time zone strings with the
 * given zone preselected, and on each change passes the chosen short name to its parent panel when
 * that panel is a CurveDateRange.
 */
using DevExpress.Mvvm;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.ViewModels
{
    public class TimeZoneOption : ListboxBase
    {
        public TimeZoneOption(string optionName, string timeZone, ViewModelBase parentPanel = null) : base(optionName, 0, parentPanel)
        {
            SetInitialTimeZones(timeZone);
        }

        #region Methods
        public void SetInitialTimeZones(string timeZone)
        {
            try
            {
                List<string> timeZones = Utility4LDS.BuildTimeZoneStrings4Ui();
                // The match ignores case; an unknown or null zone selects the first entry.
                int initialIndex = timeZones.FindIndex(o => o.Equals(timeZone, StringComparison.CurrentCultureIgnoreCase));
                if (initialIndex == -1)
                {
                    initialIndex = 0;
                }
                // The same strings are used for both option arrays.
                initOptionBase(timeZones.ToArray(), timeZones.ToArray(), initialIndex);
            }
            catch (Exception e)
            {
                // On failure the error is only logged and the options are not initialised.
                Helper.LogError(string.Format("Failed to get the time zone list, error={0}", e.Message));
            }
        }
        #endregion

        #region Implement: ListboxBase
        /// <summary>
        /// Does nothing without a CurveDateRange parent or a non-blank short name.
        /// </summary>
        public override void OnChangeRecallParentFunction(ListOptionItem para)
        {
            if (parentPanel == null || !(parentPanel is CurveDateRange))
            {
                return;
            }
            if (para == null || String.IsNullOrWhiteSpace(para.ShortName))
            {
                return;
            }
            (parentPanel as CurveDateRange).ProcessSelectedTimeZone(para.ShortName);
        }
        #endregion
    }
}
