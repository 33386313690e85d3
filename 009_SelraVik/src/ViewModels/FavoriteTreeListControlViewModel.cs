/*
 * Backs the tree of favorite groups and its export and import commands. Export has each data
 * singleton save its file, copies the four files into the marketplace export folder, and zips that
 * folder to the path the user picks. Import accepts either that zip, whose files are extracted and
 * copied back over the data paths, or a single .bin file, which is routed to the feed or symbol
 * group path by its first group. After a successful import the symbol and feed data are loaded
 * again and the tree is rebuilt. The sibling list view model, reached through ParentViewModel, is
 * then pointed at the all-symbols group. ExpandNodes, when set, runs after every tree rebuild.
 */
using DevExpress.Mvvm;
using SelraVik.Class;
using SelraVik.Models;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using EvdaNex.RTD;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.Utils;
using Newtonsoft.Json;
using SelraVik.MPTimeSeries.Class.Favorite;
using MessageBox = System.Windows.MessageBox;

namespace SelraVik.ViewModels
{
    public class FavoriteTreeListControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Optional callback run at the end of ReloadSymbolGroups; it is null-checked, so it may be
        /// left unset.
        /// </summary>
        public Action ExpandNodes;

        public MarketplaceTimeSeriesViewModel ParentViewModel { get; set; }

        public ICommand ItemExport { get; private set; }
        public ICommand ItemImport { get; private set; }

        private ObservableCollection<FavoriteSymbolGroup> _favoriteSymbolGroups = new ObservableCollection<FavoriteSymbolGroup>();

        /// <summary>
        /// Compared against file names ignoring case, with the leading dot included to match
        /// Path.GetExtension.
        /// </summary>
        private static readonly string ZIP_EXTENSION = ".zip";
        private static readonly string BIN_EXTENSION = ".bin";

        public FavoriteTreeListControlViewModel(MarketplaceTimeSeriesViewModel parentVM)
        {
            // Both commands ignore their parameter. They are created before the first
            // ReloadSymbolGroups.
            ItemExport = new DelegateCommand<object>(ExportFavoriteSymbolData);
            ItemImport = new DelegateCommand<object>(ImportFavoriteSymbolData);
            ParentViewModel = parentVM;
            ReloadSymbolGroups();
        }

        /// <summary>
        /// Static, so it uses only the data singletons and never this view model's state.
        /// </summary>
        public static void ExportFavoriteSymbolData(object obj)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Zip Files|*.zip";
            saveFileDialog1.Title = "Marketplace Favorite Symbol Export";
            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(saveFileDialog1.FileName))
            {
                return;
            }
            // A name without the extension gets it appended, e.g. "favs" becomes "favs.zip", while
            // "favs.ZIP" is left as it is.
            if (!saveFileDialog1.FileName.EndsWith(ZIP_EXTENSION, StringComparison.CurrentCultureIgnoreCase))
            {
                saveFileDialog1.FileName = saveFileDialog1.FileName + ZIP_EXTENSION;
            }
            // Each save returns the path it wrote. If any path is blank the export stops before
            // anything is copied.
            string symbolGroupFileName = FavoriteSymbolData.GetInstance().SaveSymbols();
            string symbolFileName = FavoriteRootData.GetInstance().SaveSymbols();
            string feedGroupFileName = FavoriteFeedData.GetInstance().SaveFeeds(true);
            string curveFeedGroupFileName = FavoriteCurveFeed.GetInstance().SaveFeeds(false);
            if (string.IsNullOrWhiteSpace(symbolGroupFileName) || string.IsNullOrWhiteSpace(symbolFileName) ||
                string.IsNullOrWhiteSpace(feedGroupFileName) || string.IsNullOrWhiteSpace(curveFeedGroupFileName))
            {
                MessageBox.Show("Failed to export favorite symbol data. ", "Export Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                // If any of the four files is missing, nothing is copied or zipped, no error is
                // shown, and execution reaches the finished message below.
                if (File.Exists(symbolGroupFileName) && File.Exists(symbolFileName) &&
                    File.Exists(feedGroupFileName) && File.Exists(curveFeedGroupFileName))
                {
                    // Each copy overwrites a file of the same name already in the export folder.
                    var feedGroupFolder = RTDHelper.GetFavoriteExportFolderForMarketPlace();

                    string fileNameSymbolGroup = Path.GetFileName(symbolGroupFileName);
                    string exportFileNameSymbolGroup = Path.Combine(feedGroupFolder, fileNameSymbolGroup);
                    File.Copy(symbolGroupFileName, exportFileNameSymbolGroup, true);

                    string fileNameSymbol = Path.GetFileName(symbolFileName);
                    string exportFileNameSymbol = Path.Combine(feedGroupFolder, fileNameSymbol);
                    File.Copy(symbolFileName, exportFileNameSymbol, true);

                    string fileNameFeedGroup = Path.GetFileName(feedGroupFileName);
                    string exportFileNameFeedGroup = Path.Combine(feedGroupFolder, fileNameFeedGroup);
                    File.Copy(feedGroupFileName, exportFileNameFeedGroup, true);

                    string fileNameCurveFeedGroup = Path.GetFileName(curveFeedGroupFileName);
                    string exportFileNameCurveFeedGroup = Path.Combine(feedGroupFolder, fileNameCurveFeedGroup);
                    File.Copy(curveFeedGroupFileName, exportFileNameCurveFeedGroup, true);

                    // ZipFile.CreateFromDirectory throws when the destination exists, so an
                    // earlier archive is deleted first. The zip holds everything in the folder,
                    // not only these four files.
                    if (File.Exists(saveFileDialog1.FileName))
                    {
                        File.Delete(saveFileDialog1.FileName);
                    }
                    ZipFile.CreateFromDirectory(feedGroupFolder, saveFileDialog1.FileName);
                }
            }
            catch (Exception)
            {
                // Any exception from copying, deleting or zipping ends here, so a partly written
                // archive can remain.
                MessageBox.Show("Failed to export favorite symbol data. ", "Export Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            MessageBox.Show("Finished export favorite symbol data. ", "Export Finished", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Only the symbol group and feed group paths are passed in. ExtractImportData looks up the
        /// curve feed path itself.
        /// </summary>
        public void ImportFavoriteSymbolData(object obj)
        {
            string symbolGroupFileName = FavoriteSymbolData.GetInstance().GetPath();
            string feedGroupFileName = FavoriteFeedData.GetInstance().GetPath();

            // A cancelled dialog or a failed extract returns before any data is reloaded.
            if (!ExtractImportData(symbolGroupFileName, feedGroupFileName))
                return;

            // The files now on disk are loaded into the singletons, and the feed data is saved
            // back right after loading. This load-then-save order matters: saving first would
            // overwrite the imported feed file with the old in-memory data.
            SelraVik.Class.FavoriteSymbolData.GetInstance().LoadSymbols(true);
            SelraVik.MPTimeSeries.Class.Favorite.FavoriteFeedData.GetInstance().LoadFeeds(true, true);
            SelraVik.MPTimeSeries.Class.Favorite.FavoriteFeedData.GetInstance().SaveFeeds(true);
            // The tree is rebuilt first, then the list view model is switched to the all-symbols
            // group so both views show the imported data.
            ReloadSymbolGroups();
            ReloadFavoriteSymbols(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID);
            MessageBox.Show("Finished import favorite symbol data. ", "Import Finished", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Returns false on a cancelled dialog, a .bin with fewer than two JSON parts, or any
        /// exception. It returns true otherwise, including when the file is missing or has another
        /// extension and nothing is copied.
        /// </summary>
        public static bool ExtractImportData(string symbolGroupPath, string feedGroupPath)
        {
            OpenFileDialog saveFileDialog1 = new OpenFileDialog();
            saveFileDialog1.Filter = "Zip Files|*.zip|Binary File|*.bin";
            saveFileDialog1.Title = "Marketplace Favorite Symbol Import";
            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            var inputFile = saveFileDialog1.FileName;
            var extension = Path.GetExtension(inputFile);
            
            try
            {
                if (File.Exists(inputFile))
                {
                    if (extension.Equals(ZIP_EXTENSION, StringComparison.CurrentCultureIgnoreCase))
                    {
                        var feedGroupFolder = RTDHelper.GetFavoriteExportFolderForMarketPlace();
                        // Each entry is extracted over any file of the same name already in the
                        // folder.
                        using (var archive = ZipFile.OpenRead(inputFile))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                // Directory entries have an empty Name. Because Name is used
                                // instead of FullName, nested entries are flattened into the
                                // export folder.
                                if (entry.Name.Length > 0)
                                    entry.ExtractToFile(Path.Combine(feedGroupFolder, entry.Name), true);
                            }
                        }

                        // The zip must contain files named like the three target data files. A
                        // missing one makes File.Copy throw, which is caught below and reported as
                        // an import error.
                        string fileNameSymbolGroup = Path.GetFileName(symbolGroupPath);
                        File.Copy(Path.Combine(feedGroupFolder, fileNameSymbolGroup), symbolGroupPath, true);
                        string fileNameFeedGroup = Path.GetFileName(feedGroupPath);
                        File.Copy(Path.Combine(feedGroupFolder, fileNameFeedGroup), feedGroupPath, true);
                        string curveFeedGroupPath = FavoriteCurveFeed.GetInstance().GetPath();
                        string fileNameCurveFeedGroup = Path.GetFileName(curveFeedGroupPath);
                        File.Copy(Path.Combine(feedGroupFolder, fileNameCurveFeedGroup), curveFeedGroupPath, true);
                    }
                    else if (extension.Equals(BIN_EXTENSION, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The second JSON part is read as the list of groups. A shorter result
                        // returns false with no message.
                        var readFromBinaryFile = ReadFileStreamUtil.getJsonsFromFile(inputFile);

                        if (readFromBinaryFile.Length < 2)
                        {
                            return false;
                        }
                        var feedGroups = JsonConvert.DeserializeObject<System.Collections.Generic.List<FavoriteSymbolGroup>>(readFromBinaryFile[1]);

                        // If the first group is the favorite-feeds group under the root, the whole
                        // .bin is copied unchanged to the feed path; otherwise it goes to the
                        // symbol group path. An empty or null list throws at feedGroups[0] and
                        // ends in the catch.
                        if (feedGroups[0].ParentId == FavoriteFeedData.ROOT_GROUP_ID && feedGroups[0].GroupId == FavoriteFeedData.FAVORITE_FEEDS_GROUP_ID)
                        {
                            File.Copy(inputFile, feedGroupPath, true);
                        }
                        else
                        {
                            File.Copy(inputFile, symbolGroupPath, true);
                        }
                    }
               }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to import favorite symbol data. ", "Import Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The root group id is ignored. Any other id is forwarded to the sibling list view model
        /// through ParentViewModel.
        /// </summary>
        public void ReloadFavoriteSymbols(string id)
        {
            if (id == FavoriteSymbolData.ROOT_GROUP_ID)
                return;
            ParentViewModel.FavoriteSymbolListControlViewModel.ReloadSymbols(id);
        }
        /// <summary>
        /// Unlike the list view model, this calls GetAllSymbolGroups with true and filters nothing
        /// out. Feed groups are appended after the symbol groups, then ExpandNodes runs.
        /// </summary>
        public void ReloadSymbolGroups()
        {
            var groups = FavoriteSymbolData.GetInstance().GetAllSymbolGroups(true);
            FavoriteSymbolGroups.Clear();
            foreach (FavoriteSymbolGroup group in groups)
            {
                FavoriteSymbolGroups.Add(group);
            }

            ReloadFeedGroups();

            if (ExpandNodes != null)
            {
                ExpandNodes();
            }
        }

        /// <summary>
        /// Appends without clearing, so it only gives correct results when called from
        /// ReloadSymbolGroups after the Clear.
        /// </summary>
        private void ReloadFeedGroups()
        {
            var groups = FavoriteFeedData.GetInstance().GetAllFeedGroups(true);
            foreach (FavoriteSymbolGroup group in groups)
            {
                FavoriteSymbolGroups.Add(group);
            }
        }

        /// <summary>
        /// The new group is created through FavoriteSymbolData.AddSymbol, then the whole tree is
        /// rebuilt so the new node appears.
        /// </summary>
        public void AddNewGroup(string groupName, string selectedGroupId, bool isSubfolderOfSymbolGroup)
        {
            FavoriteSymbolData.GetInstance().AddSymbol(groupName, selectedGroupId, isSubfolderOfSymbolGroup);
            ReloadSymbolGroups();
        }

        public ObservableCollection<FavoriteSymbolGroup> FavoriteSymbolGroups
        {
            get
            {
                return _favoriteSymbolGroups;
            }
            set
            {
                _favoriteSymbolGroups = value;
                RaisePropertyChanged("FavoriteSymbolGroups");
            }
        }

        private FavoriteSymbolGroup _favoriteSymbolGroupSelected;
        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public FavoriteSymbolGroup FavoriteSymbolGroupSelected
        {
            get
            {
                return _favoriteSymbolGroupSelected;
            }

            set
            {
                _favoriteSymbolGroupSelected = value;
                RaisePropertyChanged("FavoriteSymbolGroupSelected");
            }
        }
    }
}
