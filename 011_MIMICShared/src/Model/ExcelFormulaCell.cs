/*
 * Reads the formula of one Excel cell and works out which add-in function it calls.
 * GetExcelFormulaCell or the public constructor stores the range, and SetExcelFormulaCell fills
 * OriginalFormula with the raw text and EffectiveFormula with the part to classify. That part is
 * either the formula minus its first character, when the formula starts with a known function, or
 * the first known call found inside it, cut out by matching parentheses. The Is and Contain
 * properties test EffectiveFormula by prefix or substring, and WhatFunction and
 * HasValidFormulaCell combine them. A failed read is logged and leaves both strings empty, so
 * every test returns false.
 */
using MIMICShared;
using NetOffice.ExcelApi;
using Utilities;


namespace MIMICShared.Model
{
   public class ExcelFormulaCell
   {
      /// <summary>
      /// Never returns null: when nothing usable is selected or Excel throws, it returns the empty
      /// instance, so callers check IsCellNull instead of a null reference.
      /// </summary>
      public static ExcelFormulaCell GetExcelFormulaCell(Application xlApp)
      {
         ExcelFormulaCell formulaCell = new ExcelFormulaCell();

         try
         {
            Range r = xlApp.GetSelection();

            // A null selection, or one spanning more than one cell, yields the empty instance
            // without reading any formula.
            if (r == null || !Helper.SingleCell(r) )
            {
               return formulaCell;
            }

            // Only this path builds an instance with a range; the constructor reads the formula at
            // once.
            return new ExcelFormulaCell(r);
         }
         catch (System.Exception e)
         {
            // Any exception raised while reading the selection is logged and swallowed here; the
            // caller only sees the empty instance.
            Helper.LogError(e);
            return formulaCell;
         }
      }


      //To avoid default constructor call
      private ExcelFormulaCell()
      {
         // This is the empty state that the other constructor chains to, so both strings are
         // non-null even when the range passed in is null.
         this.Rng = null;
         this.EffectiveFormula = string.Empty;
         this.OriginalFormula = string.Empty;
      }


      public ExcelFormulaCell(Range rng) : this()
      {
         this.Rng = rng;

         // A null range keeps the empty state. SetExcelFormulaCell catches and logs its own
         // errors, so reading the formula does not make the constructor throw.
         if (rng != null)
         {
            SetExcelFormulaCell();
         }
      }


      public Range Rng { get; set; }
      /// <summary>
      /// EffectiveFormula is what every Is and Contain test reads; it stays empty when no known
      /// function was found.
      /// </summary>
      public string EffectiveFormula { get; set; }
      /// <summary>
      /// OriginalFormula keeps the raw formula text, leading character included, and is the text
      /// searched when a call is cut out.
      /// </summary>
      public string OriginalFormula { get; set; }

      /// <summary>
      /// True when the effective formula starts with one of the listed functions, or contains a BELDALOR
      /// or LDS element function anywhere. The LDS element functions count even though they are not
      /// listed on their own here.
      /// </summary>
      public bool HasValidFormulaCell
      {
         get
         {
            return IsLIMCSFormula || IsLIMSRFormula || IsLIMQRFormula || IsLIMFXFormula || IsOrHasBELDALORElementFunc 
               || IsMORNGETQUOTEFunction || IsMORNGETTIMESERIESFunction || IsMORNGETCURVEFunction || IsOrHasLDSElementFunc;
         }
      }

      /// <summary>
      /// Runs the prefix tests in this fixed order and returns the first that holds, so when two
      /// names both match as prefixes the earlier branch wins. Only prefix tests are used: if an
      /// element or LDP function appears in EffectiveFormula but not at its start, the result is
      /// Undefined even though HasValidFormulaCell may be true.
      /// </summary>
      public AddinConstants.Functions WhatFunction
      {
         get
         {
            if (IsLIMSRFormula)
            {
               return AddinConstants.Functions.BeldalorSr;
            }
            else if (IsLIMCSFormula)
            {
               return AddinConstants.Functions.BeldalorCs;
            }
            else if (IsLIMQRFormula)
            {
               return AddinConstants.Functions.BeldalorQr;
            }
            else if (IsLIMFXFormula)
            {
               return AddinConstants.Functions.BeldalorFx;
            }
            else if (IsBELDALORPathFunction)
            {
               return AddinConstants.Functions.BeldalorPath;
            }
            else if (IsBELDALORDescriptionFunction)
            {
               return AddinConstants.Functions.BeldalorDescription;
            }
            else if (IsBELDALORDataPointFunction)
            {
               return AddinConstants.Functions.BeldalorDataPoint;
            }
            else if (IsBELDALORConvPointFunction)
            {
               return AddinConstants.Functions.BeldalorConvPoint;
            }
            else if (IsBELDALORLastDateFunction)
            {
               return AddinConstants.Functions.BeldalorLastDate;
            }
            else if (IsBELDALORLastValueFunction)
            {
               return AddinConstants.Functions.BeldalorLastValue;
            }
            else if (IsBELDALORExpDateFunction)
            {
               return AddinConstants.Functions.BeldalorExpDate;
            }
            else if (IsBELDALORExpValueFunction)
            {
               return AddinConstants.Functions.BeldalorExpValue;
            }
            else if (IsBELDALORContractSizeFunction)
            {
               return AddinConstants.Functions.BeldalorContractSize;
            }
            else if (IsBELDALORContractMonthFunction)
            {
               return AddinConstants.Functions.BeldalorContractMonth;
            }
            else if (IsBELDALORUnitFunction)
            {
               return AddinConstants.Functions.BeldalorUnit;
            }
            else if (IsBELDALORCurrencyFunction)
            {
               return AddinConstants.Functions.BeldalorCurrency;
            }
            else if (IsBELDALORFirstDateFunction)
            {
               return AddinConstants.Functions.BeldalorFirstDate;
            }
            else if (IsBELDALORFirstNoticeFunction)
            {
               return AddinConstants.Functions.BeldalorFirstNotice;
            }
            else if (IsBELDALORColDescriptionFunction)
            {
               return AddinConstants.Functions.BeldalorColDescription;
            }
            else if (IsMORNGETQUOTEFunction)
            {
               return AddinConstants.Functions.LdsGetquote;
            }
            else if (IsMORNGETTIMESERIESFunction)
            {
               return AddinConstants.Functions.LdsGettimeseries;
            }
            else if (IsMORNGETCURVEFunction)
            {
               return AddinConstants.Functions.LdsGetcurve;
            }
            else if (IsMORNLDPVALUEFunction)
            {
               return AddinConstants.Functions.LdsLdpsValue;
            }
            else if (IsMORNLDPDATEFunction)
            {
               return AddinConstants.Functions.LdsLdpsDate;
            }
            else if (IsMORNLDPVALBYDATEFunction)
            {
               return AddinConstants.Functions.LdsLdpsValByDate;
            }
            if (IsGetMIMDataPoint)
            {
               return AddinConstants.Functions.GetMimDataPoint;
            }
            else if (IsGetMIMConvPoint)
            {
               return AddinConstants.Functions.GetMimConvPoint;
            }
            else
            {
               return AddinConstants.Functions.Undefined;
            }
         }
      }

      /// <summary>
      /// True only for the empty instance built when no single cell was available. A selected cell
      /// without a formula still has a range and gives false.
      /// </summary>
      public bool IsCellNull
      {
         get
         {
            return Rng == null;
         }
      }

      /// <summary>
      /// Like each Is property below that tests one name, this is a case-insensitive prefix check
      /// on EffectiveFormula and returns false for an empty string.
      /// </summary>
      public bool IsLIMSRFormula
      {
         get
         {
            if (string.IsNullOrEmpty(EffectiveFormula))
            {
               return false;
            }

            return EffectiveFormula.StartsWith(AddinConstants.LIMSR, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsLIMCSFormula
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.LIMCS, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsLIMQRFormula
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.LIMQR, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsLIMFXFormula
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.LIMFX, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      /// <summary>
      /// The same prefix test written as one expression; the &amp;&amp; stops before StartsWith
      /// when the formula is empty.
      /// </summary>
      public bool IsGetMIMConvPoint
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.GetMIMConvPoint, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsGetMIMDataPoint
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.GetMIMDataPoint, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      /// <summary>
      /// The BELDALOR tests below all follow this form. IsBELDALORElementFunction combines all of
      /// them, and IsDataPointFunction combines the data point and conversion point ones.
      /// </summary>
      public bool IsBELDALORPathFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORPath, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORDescriptionFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORDescription, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORLastValueFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORLastValue, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORLastDateFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORLastDate, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORExpValueFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORExpValue, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORExpDateFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORExpDate, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORContractSizeFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORContractSize, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORContractMonthFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORContractMonth, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORCurrencyFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORCurrency, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORUnitFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORUnit, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORFirstNoticeFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORFirstNotice, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORColDescriptionFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORColDescription, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORFirstDateFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORFirstDate, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORDataPointFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORDataPoint, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      public bool IsBELDALORConvPointFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               this.EffectiveFormula.StartsWith(AddinConstants.BELDALORConvPoint, System.StringComparison.InvariantCultureIgnoreCase));
         }
      }

      /// <summary>
      /// Only prefix tests are used here. IsOrHasBELDALORElementFunc also counts element functions
      /// nested deeper in the expression.
      /// </summary>
      public bool IsBELDALORElementFunction
      {
         get
         {
            return IsBELDALORPathFunction || IsBELDALORDescriptionFunction ||
               IsBELDALORLastValueFunction || IsBELDALORLastDateFunction ||
               IsBELDALORExpDateFunction || IsBELDALORExpValueFunction ||
               IsBELDALORContractSizeFunction || IsBELDALORContractMonthFunction || IsBELDALORCurrencyFunction || IsBELDALORUnitFunction ||
               IsBELDALORFirstNoticeFunction || IsBELDALORColDescriptionFunction ||
               IsBELDALORFirstDateFunction || IsBELDALORDataPointFunction || IsBELDALORConvPointFunction || IsGetMIMDataPoint || IsGetMIMConvPoint;
         }
      }

      //Or contains BELDALOR element Function
      public bool IsOrHasBELDALORElementFunc
      {
         get
         {
            return IsBELDALORElementFunction || ContainBELDALORElementFunction;
         }
      }

      /// <summary>
      /// True when EffectiveFormula starts with one of the three LDP functions, or contains one of
      /// them anywhere through ContainLDSElementFunction.
      /// </summary>
      public bool IsOrHasLDSElementFunc
      {
         get
         {
            return IsMarketElementFunction || ContainLDSElementFunction;
         }
      }

      /// <summary>
      /// Covers only the four data point and conversion point functions from the BELDALOR and
      /// GetMIM groups, found either at the start of the formula or anywhere in it.
      /// </summary>
      public bool IsOrHasDataPointFunc
      {
         get
         {
            return IsDataPointFunction || ContainDataPointFunction;
         }
      }

      private bool IsDataPointFunction
      {
         get
         {
            // Prefix form of ContainDataPointFunction over the same four names.
            return IsBELDALORDataPointFunction || IsBELDALORConvPointFunction || IsGetMIMDataPoint || IsGetMIMConvPoint;
         }
      }

      /// <summary>
      /// string.Contains(string) is ordinal and case-sensitive. A name written in a different
      /// letter case from its constant is therefore found by the prefix tests but not here.
      /// </summary>
      private bool ContainDataPointFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               (this.EffectiveFormula.Contains(AddinConstants.BELDALORDataPoint) || this.EffectiveFormula.Contains(AddinConstants.BELDALORConvPoint)
               || this.EffectiveFormula.Contains(AddinConstants.GetMIMDataPoint) || this.EffectiveFormula.Contains(AddinConstants.GetMIMConvPoint)));
         }
      }

      /// <summary>
      /// This is case-sensitive like ContainDataPointFunction. The list must be kept in step with
      /// IsBELDALORElementFunction.
      /// </summary>
      public bool ContainBELDALORElementFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               (this.EffectiveFormula.Contains(AddinConstants.BELDALORPath) || this.EffectiveFormula.Contains(AddinConstants.BELDALORDescription) ||
               this.EffectiveFormula.Contains(AddinConstants.BELDALORLastValue) || this.EffectiveFormula.Contains(AddinConstants.BELDALORLastDate) ||
               this.EffectiveFormula.Contains(AddinConstants.BELDALORExpDate) || this.EffectiveFormula.Contains(AddinConstants.BELDALORExpValue) ||
               this.EffectiveFormula.Contains(AddinConstants.BELDALORContractSize) || this.EffectiveFormula.Contains(AddinConstants.BELDALORContractMonth) ||
               this.EffectiveFormula.Contains(AddinConstants.BELDALORCurrency) || this.EffectiveFormula.Contains(AddinConstants.BELDALORUnit) ||
               this.EffectiveFormula.Contains(AddinConstants.BELDALORFirstNotice) || this.EffectiveFormula.Contains(AddinConstants.BELDALORColDescription) ||
               this.EffectiveFormula.Contains(AddinConstants.BELDALORFirstDate) || this.EffectiveFormula.Contains(AddinConstants.BELDALORDataPoint) ||
               this.EffectiveFormula.Contains(AddinConstants.BELDALORConvPoint) || this.EffectiveFormula.Contains(AddinConstants.GetMIMDataPoint) ||
               this.EffectiveFormula.Contains(AddinConstants.GetMIMConvPoint)));
         }
      }

      /// <summary>
      /// Case-sensitive substring test for the three LDP names only; the quote, time series and
      /// curve names are left out.
      /// </summary>
      public bool ContainLDSElementFunction
      {
         get
         {
            return (!string.IsNullOrEmpty(this.EffectiveFormula) &&
               (this.EffectiveFormula.Contains(AddinConstants.MORNLDPDATE) || this.EffectiveFormula.Contains(AddinConstants.MORNLDPVALBYDATE) ||
               this.EffectiveFormula.Contains(AddinConstants.MORNLDPVALUE)));
         }
      }

      /// <summary>
      /// Prefix-only counterpart of ContainLDSElementFunction over the same three names.
      /// </summary>
      public bool IsMarketElementFunction
      {
         get
         {
            return IsMORNLDPVALUEFunction || IsMORNLDPDATEFunction || IsMORNLDPVALBYDATEFunction;
         }
      }


      /// <summary>
      /// The quote, time series and curve tests have no Contain counterpart, so these functions
      /// count only when EffectiveFormula starts with the name.
      /// </summary>
      public bool IsMORNGETQUOTEFunction
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.MORNGETQUOTE, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsMORNGETTIMESERIESFunction
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.MORNGETTIMESERIES, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsMORNGETCURVEFunction
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.MORNGETCURVE, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsMORNLDPVALUEFunction
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.MORNLDPVALUE, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsMORNLDPDATEFunction
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.MORNLDPDATE, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      public bool IsMORNLDPVALBYDATEFunction
      {
         get
         {
            if (string.IsNullOrEmpty(this.EffectiveFormula))
            {
               return false;
            }

            return this.EffectiveFormula.StartsWith(AddinConstants.MORNLDPVALBYDATE, System.StringComparison.InvariantCultureIgnoreCase);
         }
      }

      /// <summary>
      /// Both strings are cleared first, so an early return or a logged exception leaves them empty
      /// instead of holding values from an earlier read.
      /// </summary>
      private void SetExcelFormulaCell()
      {
         try
         {
            OriginalFormula = string.Empty;
            EffectiveFormula = string.Empty;

            if (Rng == null || !Helper.SingleCell(Rng))
            {
               return;
            }
           
            // A null formula becomes an empty string, so the ToLower and Substring calls below
            // always get a string.
            OriginalFormula = (string)Rng.GetFormula() ?? string.Empty;

            // The copy is lowercased with the current culture and then compared with the
            // case-sensitive StartsWith(string). Each FUNCTION constant must therefore be
            // lowercase to match at all.
            var o = OriginalFormula.ToLower();

            // Fast path: the whole formula is tested against each function constant. On a hit,
            // everything after the leading character is kept, including any text after the call,
            // so a matching =X(1)+2 gives X(1)+2.
            if (o.StartsWith(AddinConstants.LIMSRFUNCTION) ||
               o.StartsWith(AddinConstants.LIMCSFUNCTION) ||
               o.StartsWith(AddinConstants.LIMQRFUNCTION) ||
               o.StartsWith(AddinConstants.LIMFXFUNCTION) ||
               o.StartsWith(AddinConstants.GetMIMConvPointFUNCTION) ||
               o.StartsWith(AddinConstants.GetMIMDataPointFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORPathFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORDescriptionFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORLastValueFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORLastDateFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORExpDateFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORExpValueFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORContractSizeFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORContractMonthFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORCurrencyFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORUnitFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORFirstNoticeFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORColDescriptionFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORFirstDateFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORDataPointFUNCTION) ||
               o.StartsWith(AddinConstants.BELDALORConvPointFUNCTION) ||
               o.StartsWith(AddinConstants.MORNGETQUOTEFunction) ||
               o.StartsWith(AddinConstants.MORNGETTIMESERIESFunction) ||
               o.StartsWith(AddinConstants.MORNGETCURVEFunction) ||
               o.StartsWith(AddinConstants.MORNLDPVALUEFunction) ||
               o.StartsWith(AddinConstants.MORNLDPDATEFunction) ||
               o.StartsWith(AddinConstants.MORNLDPVALBYDATEFunction))            
            {
               EffectiveFormula = OriginalFormula.Substring(1);
               return;
            }


            // The search text drops the first character. ExtractEffectiveFormulaString still
            // searches OriginalFormula, so its positions refer to the full formula.
            string formula = 
               (!string.IsNullOrEmpty(OriginalFormula) && OriginalFormula.Length > 0) ? OriginalFormula.Substring(1) :
               string.Empty; 

            // The first name in this list found anywhere wins, not the leftmost one in the text:
            // with both LIMCS and LIMSR present, LIMSR is extracted even when LIMCS comes first.
            // If no name is found, EffectiveFormula stays empty.
            if (formula.IndexOf(AddinConstants.LIMSR, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.LIMSR);
            }
            else if (formula.IndexOf(AddinConstants.LIMCS, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.LIMCS);
            }
            else if (formula.IndexOf(AddinConstants.LIMQR, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.LIMQR);
            }
            else if (formula.IndexOf(AddinConstants.LIMFX, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.LIMFX);
            }
            else if (formula.IndexOf(AddinConstants.GetMIMConvPoint, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.GetMIMConvPoint);
            }
            else if (formula.IndexOf(AddinConstants.GetMIMDataPoint, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.GetMIMDataPoint);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORPath, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORPath);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORDescription, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORDescription);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORLastDate, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORLastDate);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORLastValue, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORLastValue);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORExpDate, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORExpDate);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORExpValue, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORExpValue);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORContractSize, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORContractSize);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORContractMonth, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORContractMonth);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORCurrency, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORCurrency);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORUnit, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORUnit);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORFirstNotice, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORFirstNotice);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORColDescription, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORColDescription);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORFirstDate, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORFirstDate);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORDataPoint, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORDataPoint);
            }
            else if (formula.IndexOf(AddinConstants.BELDALORConvPoint, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.BELDALORConvPoint);
            }
            else if (formula.IndexOf(AddinConstants.MORNGETQUOTE, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.MORNGETQUOTE);
            }
            else if (formula.IndexOf(AddinConstants.MORNGETTIMESERIES, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.MORNGETTIMESERIES);
            }
            else if (formula.IndexOf(AddinConstants.MORNGETCURVE, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.MORNGETCURVE);
            }
            else if (formula.IndexOf(AddinConstants.MORNLDPVALBYDATE, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.MORNLDPVALBYDATE);
            }
            else if (formula.IndexOf(AddinConstants.MORNLDPDATE, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.MORNLDPDATE);
            }
            else if (formula.IndexOf(AddinConstants.MORNLDPVALUE, System.StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               ExtractEffectiveFormulaString(AddinConstants.MORNLDPVALUE);
            }
         }
         catch (System.Exception e)
         {
            // Logging here is the only trace of a failed read; the cell then behaves like one
            // without a known function.
            Helper.LogError(e);
         }
      }

      /// <summary>
      /// Cuts the first case-insensitive occurrence of function, with its argument list, out of
      /// OriginalFormula by counting parentheses. Example with function F and =ROUND(F(A1,(2)),0):
      /// idxStart is 7 and scanning starts at 9. The '(' at 12 makes nL 2, and the ')' at 14 and 15
      /// make nR 1 and 2, so EffectiveFormula becomes the nine characters F(A1,(2)).
      /// </summary>
      private void ExtractEffectiveFormulaString(string function)
      {
         int idxStart = OriginalFormula.IndexOf(function, System.StringComparison.InvariantCultureIgnoreCase);

         // The IndexOf result is negative when the name is absent, and that case gives an empty
         // result.
         if (string.IsNullOrEmpty(OriginalFormula) || idxStart < 0)
         {
            EffectiveFormula = string.Empty;
            return;
         }

         int len = function.Length;
         // The character right after the name is skipped and counted as the opening parenthesis
         // through nL = 1, without being checked.
         int idx = idxStart + len + 1;
         const int CHECK_END_INDEX = 1;
         int nL = 1, nR = 0;

         // Each '(' and ')' after the name is counted, including any inside quoted text. The loop
         // stops at the ')' that balances the count, or at the end of the string.
         while (idx < OriginalFormula.Length && (nL != nR))
         {
            // Reads one character at a time as a string of length one.
            string s = OriginalFormula.Substring(idx, CHECK_END_INDEX);

            if (s == "(")
            {
               nL++;
            }

            if (s == ")")
            {
               nR++;

               if (nL == nR)
               {
                  // The length runs from the start of the name through the closing parenthesis
                  // inclusive, hence the +1.
                  EffectiveFormula = OriginalFormula.Substring(idxStart, (idx - idxStart) + 1);
                  return;
               }
            }

            idx++;
         }

         // Reaching the end without balance, as with text that stops after F(A1, leaves
         // EffectiveFormula empty, so all tests report false.
         EffectiveFormula = string.Empty;
      }
   }
}
