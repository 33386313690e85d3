// Stand-in for NetOffice's ExcelApi and OfficeApi enums (the members called), with Excel's and Office's own values.
namespace NetOffice.ExcelApi.Enums
{
    public enum XlApplicationInternational
    {
        xlDateSeparator = 17, xlYearCode = 19, xlMonthCode = 20, xlDayCode = 21, xlHourCode = 22, xlMinuteCode = 23, xlSecondCode = 24
    }
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlBuiltInDialog { xlDialogFunctionWizard = 450 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
    public enum XlCellType { xlCellTypeFormulas = -4123 }
    public enum XlHAlign { xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteValues = -4163, xlPasteFormats = -4122 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
    public enum XlReferenceStyle { xlA1 = 1 }
    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0 }
    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonCaption = 2 }
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
}
