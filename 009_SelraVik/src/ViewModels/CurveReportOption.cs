/*
 * Exposes a curve's report options as bindable properties over a separate ReportOptions object.
 * The constructor creates that object and fills it from the curve's reportOpt through CopyFrom. UI
 * edits change only this object, and UpdateCurveFromUi passes them back into a curve the same way,
 * so edits reach the curve only when that method is called. Most setters store and notify
 * unconditionally; only the clear settings compare first and keep ClearWorksheet and ClearCells
 * mutually exclusive.
 */
namespace SelraVik.ViewModels
{
    using SelraVik.Class;
    using SelraVik.Models;

    public class CurveReportOption : MIMICWPFLib.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Public and settable. Every property getter reads it, so it must be set before any
        /// binding reads a value; the public constructor does this.
        /// </summary>
        public ReportOptions Model { get; set; }

        #region Report Options properties

        public bool CsLimitContracts
        {
            get
            {
                return Model.CsLimitContracts;
            }
            set
            {
                // Unlike the clear settings below, this and the other plain setters raise a
                // notification on every assignment, even when the value is unchanged.
                Model.CsLimitContracts = value;
                OnPropertyChanged("CsLimitContracts");
            }
        }
        public int NumOfContracts
        {
            get
            {
                return Model.NumOfContracts;
            }
            set
            {
                // There is no range check, so zero or negative counts are stored as given.
                Model.NumOfContracts = value;
                OnPropertyChanged("NumOfContracts");
            }
        }
        public bool DisplayNaNs
        {
            get
            {
                return Model.DisplayNaNs;
            }
            set
            {
                Model.DisplayNaNs = value;
                OnPropertyChanged("DisplayNaNs");
            }
        }

        public bool SortContractsAscending
        {
            get
            {
                return Model.SortContractsAscending;
            }
            set
            {
                Model.SortContractsAscending = value;
                OnPropertyChanged("SortContractsAscending");
            }
        }

        public bool SortTransactionDatesAscending
        {
            get
            {
                return Model.SortTransactionDatesAscending;
            }
            set
            {
                Model.SortTransactionDatesAscending = value;
                OnPropertyChanged("SortTransactionDatesAscending");
            }
        }

        public bool PlotHorizontal
        {
            get
            {
                return Model.PlotHorizontal;
            }
            set
            {
                Model.PlotHorizontal = value;
                OnPropertyChanged("PlotHorizontal");
            }
        }
        public bool CompactPlot
        {
            get
            {
                return Model.CompactPlot;
            }
            set
            {
                Model.CompactPlot = value;
                OnPropertyChanged("CompactPlot");
            }
        }
        public bool AutoFit
        {
            get
            {
                return Model.AutoFit;
            }
            set
            {
                Model.AutoFit = value;
                OnPropertyChanged("AutoFit");
            }
        }

        public bool DisplayContinuousContracts
        {
            get
            {
                return Model.DisplayContinuousContracts;
            }
            set
            {
                Model.DisplayContinuousContracts = value;
                OnPropertyChanged("DisplayContinuousContracts");
            }
        }

        public int DecimalPrecision
        {
            get
            {
                return Model.DecimalPrecision;
            }
            set
            {
                Model.DecimalPrecision = value;
                OnPropertyChanged("DecimalPrecision");
            }
        }

        public bool ClearWorksheet
        {
            get
            {
                return Model.ClearWorksheet;
            }
            set
            {
                if (Model.ClearWorksheet != value)
                {
                    Model.ClearWorksheet = value;
                    // Turning ClearWorksheet on switches ClearCells off through its setter, and
                    // that setter then also empties ClearCellRange.
                    if (Model.ClearWorksheet)
                    {
                        ClearCells = false;
                    }
                    OnPropertyChanged("ClearWorksheet");
                }
            }
        }
        public bool ClearCells
        {
            get
            {
                return Model.ClearCells;
            }
            set
            {
                if (Model.ClearCells != value)
                {
                    Model.ClearCells = value;
                    // Turning ClearCells on clears ClearWorksheet, and turning it off discards the
                    // typed range. The equality guards end the back-and-forth between the two
                    // setters after one step.
                    if (Model.ClearCells)
                    {
                        ClearWorksheet = false;
                    }
                    else
                    {
                        ClearCellRange = "";
                    }
                    OnPropertyChanged("ClearCells");
                }
            }
        }

        public string ClearCellRange
        {
            get
            {
                // Null reads as empty, but the setter compares the raw value, so writing empty
                // over null still stores and notifies.
                return Model.ClearCellRange ?? "";
            }
            set
            {
                if (Model.ClearCellRange != value)
                {
                    Model.ClearCellRange = value;
                    OnPropertyChanged("ClearCellRange");
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so code outside the class must supply a curve to create an instance.
        /// </summary>
        private CurveReportOption()
        {
        }

        public CurveReportOption(MpCurve mpCurve)
        {
            // A new object is created here, so edits go to it rather than to the object held in
            // mpCurve.reportOpt.
            this.Model = new ReportOptions();
            this.Model.CopyFrom(mpCurve.reportOpt);
        }
        #endregion
        public void UpdateCurveFromUi(MpCurve mpCurve)
        {
            // Applies the edited options to the curve passed in, which need not be the one given
            // to the constructor.
            mpCurve.reportOpt.CopyFrom(Model);
        }
    }     
}
