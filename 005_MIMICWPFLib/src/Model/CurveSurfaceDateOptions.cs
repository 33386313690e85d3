/*
 * A date window for curve and surface requests, built on BasketDateOptions. It adds a last-curve
 * end that excludes the Today end and writes "LAST" and "LAST-N" tokens into the date strings. It
 * removes "All Data" from this instance's period list. It also counts output days, skipping
 * weekends unless CSFillWeekend is on.
 */
using System;
using System.Collections.Generic;
using MIMICShared.Model;
using MIMICShared.ViewModel;
using Utilities;


namespace MIMICWPFLib.Model
{
    public class CurveSurfaceDateOptions : BasketDateOptions
	{
        public CurveSurfaceDateOptions() 
        {
            Init();

        }

        /// <summary>
        /// This Init hides the base Init rather than overriding it. Setting "Weeks" while the
        /// base's relative flag is still on moves StartDate to seven days before EndDate.
        /// RelativeChecked is then cleared, so both date strings read "LAST".
        /// </summary>
        public void Init() 
        {
            LastCurveChecked = true;
            RelativeTimeValue = 1;
            SelectedItem = "Weeks";
            RelativeChecked = false;

            allDatePeriods.Remove("All Data");
            NoOfContractsValue = 1;
            LimitContracts = false;
            CSFillWeekend = false;
            SelectedFillWeekendValue = Utilities.AddinConstants.CSUseLastDate;
        }

        private bool _lastCurveChecked;
        /// <summary>
        /// Turning this on clears TodayChecked. SetRelativeEndDate then resets EndDate to now when
        /// Today is on, which is the only way the TodayChecked override refreshes EndDate.
        /// </summary>
        public bool LastCurveChecked
        {
            get
            {
                return _lastCurveChecked;
            }
            set
            {
                _lastCurveChecked = value;
                OnPropertyChanged("LastCurveChecked");
                OnPropertyChanged("EnableEndDate");
                OnPropertyChanged("EnableStartDate");
                if (value)
                {
                    this.TodayChecked = false;
                }
                SetRelativeEndDate();
            }

        }

        public bool EnableLastCurve
        {
            get
            {
                return !AllDataSelected;
            }
        }

        /// <summary>
        /// Unlike the base setter, this does not reset EndDate itself; turning it on clears
        /// LastCurveChecked, whose setter does. Both flags off means an explicit end date.
        /// </summary>
        public override bool TodayChecked
        {
            get { return todayChecked; }
            set
            {
                todayChecked = value;
                OnPropertyChanged("TodayChecked");
                OnPropertyChanged("EnableEndDate");
                if (value)
                {
                    LastCurveChecked = false;
                }
            }

        }

        private void SetRelativeEndDate()
        {
            if (TodayChecked)
            {
                this.EndDate = DateTime.Now;
            }
        }

        public override string EndDateStr
        {
            get
            {
                if (LastCurveChecked)
                {
                    return "LAST";
                }
                else if(TodayChecked)
                {
                    return "TODAY()";
                }
                else
                {
                    return EndDate.ToString(AddinConstants.UTC_DATE_FORMAT);
                }
            }

        }

        /// <summary>
        /// Returns 1 for "LAST". Tokens such as "TODAY()-7" fail to parse and give
        /// GetRelativeDays() + 1, so 1 Week gives 8. For a parsed date, days are counted back from
        /// EndDate, skipping weekends unless CSFillWeekend is on. A Wednesday-to-previous-Wednesday
        /// window gives 6, or 8 with weekends. RelativeChecked also keeps the loop going until the
        /// count exceeds |relativeDays|.
        /// </summary>
        public int GetNumOfTransDays4Output()
        {
            if (StartDateStr == "LAST")
            {
                return 1;
            }
            DateTime startDate;
            int relativeDays = GetRelativeDays();

            if (DateTime.TryParse(this.StartDateStr, out startDate))
            {
                int numberOfDays = 0;
                for (DateTime dt = this.EndDate.Date; dt.Date >= this.StartDate.Date ||
                    (RelativeChecked && numberOfDays <= Math.Abs(relativeDays) ); dt = dt.AddDays(-1))
                {
                    if (CSFillWeekend || (dt.DayOfWeek != DayOfWeek.Saturday 
                            && dt.DayOfWeek != DayOfWeek.Sunday))
                    {
                        numberOfDays++;
                    }
                }
                return numberOfDays;

            }
            else
            {
                return GetRelativeDays() + 1;
            }

        }

        /// <summary>
        /// A relative window gives "TODAY()-N" or "LAST-N", so 2 Weeks from the last curve gives
        /// "LAST-14". Without Relative, it gives "LAST" for the last curve and a formatted
        /// StartDate otherwise. Seasonal mode is not checked.
        /// </summary>
        public override string StartDateStr
        {
            get
            {
                if (LastCurveChecked && !RelativeChecked)
                {
                    return "LAST";
                }
                else if (TodayChecked && !RelativeChecked)
                {
                    return StartDate.ToString(AddinConstants.UTC_DATE_FORMAT);
                }
                else if (RelativeChecked)
                {
                    if (TodayChecked)
                    {
                        return "TODAY()-" + GetRelativeDays();
                    }
                    else if (LastCurveChecked)
                    {
                        return "LAST-" + GetRelativeDays();
                    }
                }
                return StartDate.ToString(AddinConstants.UTC_DATE_FORMAT);
            }
        }

        /// <summary>
        /// Compares with the current culture, ignoring case; this is true for the defaults, where
        /// both strings are "LAST".
        /// </summary>
        public bool StartDateEndDateAreSame
        {
            get
            {
                return StartDateStr.Equals(this.EndDateStr, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public sealed override string SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                base.SelectedItem = value;
                OnPropertyChanged("EnableLastCurve");
            }
        }

        /// <summary>
        /// Unlike the base, seasonal mode does not enable the pickers, and the last-curve end
        /// disables both.
        /// </summary>
        public override bool EnableStartDate
        {
            get { return (!RelativeChecked && !LastCurveChecked && !AllDataSelected); }
        }
        public override bool EnableEndDate
        {
            get { return (!TodayChecked && !LastCurveChecked && !AllDataSelected); ; }
        }


        private bool _csFillWeekend = false;
        public bool CSFillWeekend
        {
            get { return _csFillWeekend; }
            set
            {
                _csFillWeekend = value;
                OnPropertyChanged("CSFillWeekend");
            }
        }
        private string _csFillWeekendValue;
        public string SelectedFillWeekendValue
        {
            get
            {
                return _csFillWeekendValue;
            }
            set
            {
                _csFillWeekendValue = value;
                OnPropertyChanged("SelectedFillWeekendValue");
            }
        }
        public List<string> FillWeekendsOptions
        {
            get
            {
                return Utilities.AddinConstants.FillWeekendsOptions;
            }
        }
	}
}
