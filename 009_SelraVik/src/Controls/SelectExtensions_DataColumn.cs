/*
 * Adds a "Select Data Columns" entry to a DevExpress checked combo box and keeps it in step with
 * the data-column items, meaning FeedFields that are not meta columns. StyleSelectAllDatacols
 * supplies the extra entry. SelectColumnHelper.SelectHandler reacts to selection changes: toggling
 * the extra entry selects or clears every data column, while toggling any other item rechecks
 * whether the extra entry should be ticked. The work runs later on the editor's dispatcher, and
 * the static isLocked flag drops the selection events that the helper's own changes raise.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using SelraVik.Class;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelraVik.Controls
{
    public class SelectColumnHelper
    {
        /// <summary>
        /// This flag is shared by every editor that uses this helper. It is true only while the
        /// deferred action edits the selection, so the SelectionChanged events fired by those edits
        /// return at once.
        /// </summary>
        private static bool isLocked;

        public static void SelectHandler(object sender, SelectionChangedEventArgs e)
        {
            if (isLocked) return;
            var editor = (ComboBoxEdit)sender;
            if (editor == null) return;
            // Select data columns
            // 1. CHECK WHEN: all data columns are checked
            // 2. UNCHECK WHEN: any of the data columns are unchecked.
            // these 2 rules are in HandleAutoCheck()

            editor.Dispatcher.BeginInvoke(new Action(() =>
            {
                // This is set inside the deferred action, so it only blocks events raised
                // synchronously by the Add and Remove calls below.
                isLocked = true;
                if (ContainsSelectDataColsItem(e.AddedItems))
                {
                    // 2. IF checked Select data columns, THEN check all datacolumn
                    SelectItems(editor);
                }
                else if (ContainsSelectDataColsItem(e.RemovedItems))
                {
                    // 1. IF unchecked Select data columns THEN uncheck all data column
                    UnselectItems(editor);
                }
                else
                {
                    HandleAutoCheck(editor);
                }
                isLocked = false;
            }));
        }

        //1. CHECK WHEN: all data columns are checked
        //2. UNCHECK WHEN: any of the data columns are unchecked.
        private static void HandleAutoCheck(ComboBoxEdit editor)
        {
            ListBox listBox = GetListBox(editor);

            // Counts data columns across the whole item source. For example, 5 fields with 2 meta
            // columns give 3, and the extra entry is ticked only when all 3 are selected.
            int dataColumnCount = (editor.ItemsSource as IList<FeedFields>)
                .OfType<FeedFields>().Where(StyleSelectAllDatacols.IsDataColumn).Count();
            int selectedColumnsCount = listBox.SelectedItems
                .OfType<FeedFields>().Where(StyleSelectAllDatacols.IsDataColumn).Count();
            // First throws if the popup list holds no custom item with this display text.
            var selectDataCol = listBox.ItemsSource.OfType<DevExpress.Xpf.Editors.CustomItem>()
                                .First(item => item.DisplayText == StyleSelectAllDatacols.SelectDataCols);
            if (selectedColumnsCount == dataColumnCount)
            {
                listBox.SelectedItems.Add(selectDataCol);
            }
            else
            {
                listBox.SelectedItems.Remove(selectDataCol);
            }
        }

        private static void SelectItems(ComboBoxEdit editor)
        {
            ListBox listBox = GetListBox(editor);

            // Except skips columns that are already selected, so none is added twice.
            foreach (var Item in (editor.ItemsSource as IList<FeedFields>).OfType<FeedFields>().Where(StyleSelectAllDatacols.IsDataColumn).Except(listBox.SelectedItems.OfType<FeedFields>()))
                listBox.SelectedItems.Add(Item);
        }

        private static void UnselectItems(ComboBoxEdit editor)
        {
            ListBox listBox = GetListBox(editor);

            // ToList takes a snapshot first, because removing items changes SelectedItems while
            // the loop runs.
            foreach (var Item in listBox.SelectedItems.OfType<FeedFields>().Where(StyleSelectAllDatacols.IsDataColumn).ToList())
                listBox.SelectedItems.Remove(Item);
        }

        private static ListBox GetListBox(ComboBoxEdit editor)
        {
            // Takes the first ListBox in the popup's visual tree; First throws when none is found.
            return LayoutTreeHelper
                .GetVisualChildren((DependencyObject)PopupBaseEditHelper.GetPopup(editor).PopupContent)
                .OfType<ListBox>()
                .First();
        }

        private static bool ContainsSelectDataColsItem(IList list) => list.Cast<object>().OfType<DevExpress.Xpf.Editors.CustomItem>().Any(x => x.DisplayText == StyleSelectAllDatacols.SelectDataCols);
    }

    public class StyleSelectAllDatacols : CheckedComboBoxStyleSettings
    {
        public const string SelectDataCols = "Select Data Columns";

        /// <summary>
        /// A null entry counts as not a data column.
        /// </summary>
        public static Func<FeedFields, bool> IsDataColumn = (obj => obj != null && !obj.IsMetaColumn);

        protected override IEnumerable<DevExpress.Xpf.Editors.CustomItem> GetCustomItems(LookUpEditBase editor)
        {
            var items = base.GetCustomItems(editor).ToList();
            // The extra entry is added after the base custom items, and every item, base items
            // included, gets CustomItemTemplate.
            if (AddSelectDataCols)
            {
                items.Add(new DevExpress.Xpf.Editors.CustomItem() { DisplayText = SelectDataCols });
            }

            foreach (var item in items)
            {
                item.ItemTemplate = CustomItemTemplate;
            }
            return items;
        }

        public bool AddSelectDataCols { get; set; }
        public DataTemplate CustomItemTemplate { get; set; }
    }
}
