using System.Collections.Generic;
using System.Collections.ObjectModel;
using MIMICShared.Model;
using MIMICShared.ViewModel;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.Services
{
    /// <summary>
    /// Writes the basket into the workbook as a LIMSR, LIMCS or LIMFX formula with its labels.
    /// </summary>
    public interface IExportService
    {
        void ExportToTable(BasketSettings basketSettings, List<string> relList, List<string> colList, UserSettingsViewModel userSettings);

        void ExportToTable(CurveSurfaceSettings curveSurfaceSettings, ObservableCollection<RelInfoComplete> basketItems, UserSettingsViewModel userSettings);

        void ExportToTable(BasketSettings basketSettings, IEnumerable<string> queries, UserSettingsViewModel userSettingsViewModel);
    }
}
