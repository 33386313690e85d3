/*
 * Rearranges basket rows so that each run of adjacent rows sharing a symbol keeps at most one
 * insertTimes row, placed between its data columns and its function columns. ExpandSelectedItem
 * cuts the basket into three parts: the rows before the selected item's symbol run, the run
 * itself, and the rows after it. It then grows the run with the next unused feed column or with
 * one row per chosen column, reduces insertTimes through DeleteInsertTimes, and joins the three
 * parts back in order. DeleteInsertTimes can also be called on its own. Every method is static and
 * no state is kept between calls.
 */
using SelraVik.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.Class
{
    public class BasketDataHandler
    {
        /// <summary>
        /// BasketItemData seperate into: _data1,_data2,_data3, equals the selected row
        /// remove insertTimes
        /// put insertTimes in the end
        /// combine the _data1,_data2,_data3
        /// </summary>
        static List<List<PreviewItem>> SplitByFeedSymbol(List<PreviewItem> basketData)
        {
            // Groups consecutive rows whose symbol matches the row just before them. A row that
            // matches an earlier run but not its neighbour starts a new group, so rows A, A, B, A
            // give [[A, A], [B], [A]]. Null or empty input yields an empty outer list.
            var lValue = new List<List<PreviewItem>>();

            if (basketData == null || basketData.Count == 0)
            {
                return lValue;
            }
            var g  = new List<PreviewItem>();
            lValue.Add(g);

            var preItem = basketData[0];
            g.Add(preItem);

            if (basketData.Count <= 1)
            {
                return lValue;
            }

            for (int i = 1; i < basketData.Count; i++)
            {
                PreviewItem item = basketData[i];

                // Each row is compared with its immediate predecessor, not with the first row of
                // the group.
                if (item.ShareSameSymbol(preItem))
                {
                    g.Add(item);
                }
                else   //if different symbols, open a new group
                {
                    g = new List<PreviewItem>();
                    lValue.Add(g);

                    g.Add(item);
                }

                preItem = item;
            }

            return lValue;
        }

        static void DeleteSingleSymbolInsertTimes(List<PreviewItem> newBasketItems)
        {
            //delete insertTimes
            var insertTimes = newBasketItems.Where(row =>
            {
                return String.Compare(row.SelectedColumnText, "insertTimes", true) == 0;
            }).ToList();

            foreach (var item in insertTimes)
            {
                newBasketItems.Remove(item);
            }

            // The index is computed after the removal, so it refers to positions in the shortened
            // list.
            var insertIndex = FindInsertIndex(newBasketItems);

            //insert the last one to the last function place, or the end of list
            if (insertTimes.Count() > 0)
            {
                if (insertIndex != -1)
                {
                    newBasketItems.Insert(insertIndex, insertTimes.ElementAt(0));
                }
                else
                {
                    newBasketItems.Add(insertTimes.ElementAt(0));
                }
            }

        }
        public static int FindInsertIndex(List<PreviewItem> newBasketItems)
        {
            int insertIndex = -1;
            //find the place to insert insertTimes: before breakrow, after function row
            int firstBreakRowIndex = newBasketItems.FindIndex(row =>
            {
                return !row.SelectedColumnText.StartsWith("@");
            });
            int firstFunctionRowIndex = newBasketItems.FindIndex(row =>
            {
                return row.SelectedColumnText.StartsWith("@");
            });
            if (firstBreakRowIndex != -1 && firstFunctionRowIndex != -1)   // if there are functions and break,2 scenario: break function function break
            {
                // Leading function rows are skipped because the search restarts at the first break
                // row.
                if (firstFunctionRowIndex < firstBreakRowIndex)
                {
                    insertIndex = newBasketItems.FindIndex(firstBreakRowIndex,
                        row =>
                        {
                            return row.SelectedColumnText.StartsWith("@");
                        });
                }
                else
                {
                    insertIndex = firstFunctionRowIndex;
                }
            }

            return insertIndex;
        }

        /// <summary>
        ///  delete the insertTimes, only one is needed.
        ///  combine the three list
        /// </summary>
        /// <param name="previewItems"></param>
        /// <returns></returns>
        public static List<PreviewItem> DeleteInsertTimes(IEnumerable<PreviewItem> previewItems)
        {
            // ToList makes a new list, so the list operations below work on this copy rather than
            // on the caller's sequence.
            var newBasketItems = previewItems.ToList();

            //seperate into several lists, as each has only one insertTimes
            //only insert function col to the last row
            var itemGroups = SplitByFeedSymbol(newBasketItems);
            foreach (var items in itemGroups)
            {
                // Each symbol run is handled separately, so a basket with two symbol runs can keep
                // one insertTimes row per run.
                DeleteSingleSymbolInsertTimes(items);
            }

            //combine back to one list
            var newItems = MergeBack(itemGroups);

            // Runs are concatenated in their original order, so only positions inside each run
            // change.
            newBasketItems.Clear();
            newBasketItems.AddRange(newItems);

            return newBasketItems;
        }

        /// <summary>
        /// Returns the entries of SelectedItem.Columns whose display name matches any selected
        /// column, ignoring case, in the feed's column order rather than the order given. Selected
        /// names absent from the feed are dropped. Example: feed columns a, b, c with selection c,
        /// a gives a, c. A null item or a null selection returns selectedCols unchanged.
        /// </summary>
        static List<FeedFields> SortSelectedCols(PreviewItem SelectedItem, List<FeedFields> selectedCols)
        {
            if (SelectedItem == null || selectedCols == null)
            {
                return selectedCols;
            }

            var newSelectedCols = new List<FeedFields>();
            foreach (var col in SelectedItem.Columns)
            {
                bool existCol = false;
                foreach (var col2 in selectedCols)
                {
                    if (String.Compare(col.fieldDisplayName, col2.fieldDisplayName, true) == 0)
                    {
                        existCol = true;
                        break;
                    }
                }
                if (existCol)
                {
                    // The feed's own column object is kept, not the one from the selection.
                    newSelectedCols.Add(col);
                }
            }

            return newSelectedCols;
        }

        /// <summary>
        /// Only the selected item's run of same-symbol rows changes. With a null selection that run
        /// gains the next unused feed column; otherwise the selected row is replaced by one row per
        /// selected column. The run then keeps a single insertTimes row. If the item is not in the
        /// basket, the run is empty: a null selection appends the item after all rows, and a
        /// non-null selection leaves the basket as it was.
        /// </summary>
        public static IEnumerable<PreviewItem> ExpandSelectedItem(IEnumerable<PreviewItem> basketData,
            PreviewItem SelectedItem,
            List<FeedFields> selectedCols)
        {
            //re-order the selected cols based on the feed header order
            selectedCols = SortSelectedCols(SelectedItem, selectedCols);

            var basketItems = basketData.ToList();
            // Always three lists (before, the run containing the selected item, after); index 1 is
            // the only part changed below.
            var basketGroups = GetAdjacentSameItems(basketItems, SelectedItem);

            if (selectedCols == null)
            {
                AddNextCol(basketGroups[1], SelectedItem);
            }
            else
            {
                ReplaceWithSelectedCols(basketGroups[1], SelectedItem, 
                    selectedCols);
            }

            // Index 1 is reassigned because DeleteInsertTimes returns a new list rather than
            // changing the one passed in.
            basketGroups[1] = DeleteInsertTimes(basketGroups[1]);

            return MergeBack(basketGroups);
        }

        /// <summary>
        /// Splits the basket into three lists around the selected item's symbol run, walking
        /// backward and then forward from its index while rows share its symbol. Example: A1, B1,
        /// B2, B3, C1 with B2 selected stops at index 0 going back and at index 4 going forward,
        /// giving [A1], [B1, B2, B3], [C1].
        /// </summary>
        private static List<List<PreviewItem>> GetAdjacentSameItems(List<PreviewItem> basketItems, PreviewItem basketSelectedItem)
        {
            List<List<PreviewItem>> lresult = new List<List<PreviewItem>>();
            if (basketItems.Count == 0)
            {
                lresult.Add(new List<PreviewItem>());
                lresult.Add(new List<PreviewItem>());
                lresult.Add(new List<PreviewItem>());
                return lresult;
            }

            // FindBasketIndex falls back to the first row with the same symbol, so the row at this
            // index may be a different object from the selected item.
            int indexInBasket = FindBasketIndex(basketItems, basketSelectedItem);
            if (indexInBasket == -1) //row doesn't exist in the basket
            {
                lresult.Add(basketItems);
                lresult.Add(new List<PreviewItem>());
                lresult.Add(new List<PreviewItem>());
                return lresult;
            } 

            //all these items are adjacent same
            var sameSymbolItems = new List<PreviewItem>();

            int befIndex = indexInBasket - 1;
            for (; befIndex >= 0; befIndex--)
            {
                PreviewItem beforeItem = basketItems[befIndex];
                if (beforeItem.ShareSameSymbol(basketSelectedItem))
                {
                    sameSymbolItems.Insert(0, beforeItem);
                }
                else
                {
                    break;
                }
            }
            // The row taken from the basket is added, not the item passed in.
            sameSymbolItems.Add(basketItems[indexInBasket]);  //add the selected one 

            int afterIndex = indexInBasket + 1;
            for (; afterIndex < basketItems.Count; afterIndex++)
            {
                PreviewItem afterItem = basketItems[afterIndex];
                if (afterItem.ShareSameSymbol(basketSelectedItem))
                {
                    sameSymbolItems.Add(afterItem);
                }
                else
                {
                    break;
                }
            }

            var itemsBefore = new List<PreviewItem>();
            // befIndex ends on the first non-matching row before the run (or -1) and afterIndex on
            // the first non-matching row after it (or Count), so these loops take exactly what
            // lies outside the run.
            for (int i = 0; i <= befIndex; i++)
            {
                itemsBefore.Add(basketItems[i]);
            }
            var itemsAfter = new List<PreviewItem>();
            for (int i = afterIndex; i < basketItems.Count; i++)
            {
                itemsAfter.Add(basketItems[i]);
            }
            lresult.Add(itemsBefore);
            lresult.Add(sameSymbolItems);
            lresult.Add(itemsAfter);

            return lresult;
        }

        /// <summary>
        /// add next col of the selected one
        /// </summary>
        /// <param name="basketItems"></param>
        /// <param name="basketSelectedItem"></param>
        private static void AddNextCol(List<PreviewItem> basketItems, PreviewItem basketSelectedItem)    //if check only header, add as last line
        {
            // Finds the first column in the item's feed column list that no row in the run has
            // selected, and marks it on the item through AddselectedRow. The item goes in right
            // after the row holding the preceding feed column, or at the start for the first
            // column. Example: feed columns a, b, c with rows on a and b picks c (index 2) and
            // inserts it after b. An empty run just receives the item.
            if (basketItems.Count == 0)
            {
                basketItems.Add(basketSelectedItem);
                return;
            }

            // newRow refers to the same object as basketSelectedItem, so AddselectedRow acts on
            // the caller's item and that item is what gets inserted.
            var newRow = basketSelectedItem;

            int iSelColIndex = -1;   //selected col index on the feed
            {
                for (int i = 0; i < basketSelectedItem.Columns.Count; i++)
                {
                    int iColIndex = FindColumnIndex(basketItems, basketSelectedItem.Columns[i]);
                    if (iColIndex == -1)
                    {
                        iSelColIndex = i;
                        break;
                    }
                }
            }

            //set this column as the next column by index
            if (iSelColIndex != -1)
            {
                newRow.AddselectedRow(iSelColIndex);   //set this column as the next column
            }

            // When every feed column already has a row, iSelColIndex stays -1 and nothing is
            // inserted.
            if (iSelColIndex == 0)   //if current column is the first one on the feed 
            {
                basketItems.Insert(0, newRow);
            }
            else if (iSelColIndex > 0)  //if current column is not the first one on the feed, check previous col on the feed, and add after it
            {
                int iBasIndex = FindColumnIndex(basketItems, basketSelectedItem.Columns[iSelColIndex - 1]);  //find previous col index
                if (iBasIndex != -1)  //add selected row after previous one
                {
                    basketItems.Insert(iBasIndex + 1, newRow);
                }
                else //if feed column1 was deleted, add this one at last row
                {
                    basketItems.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first row whose selected column text equals the column's
        /// display name under an ordinal, case-sensitive comparison, or -1 if there is none.
        /// </summary>
        private static int FindColumnIndex(List<PreviewItem> basketItems, FeedFields currentColumn)
        {
            int iIndex = -1;

            int ii = 0;
            foreach (var row in basketItems)
            {
                if (row.SelectedColumnText.Equals(currentColumn.fieldDisplayName))
                {
                    iIndex = ii;
                    break;
                }
                ii++;
            }

            return iIndex;
        }

        /// <summary>
        /// Each row equal to the selected item is replaced by one copy per selected column, in
        /// selectedCols order, with that column selected; other rows keep their place. The list is
        /// cleared and refilled in place, so the caller's reference to it sees the result. An empty
        /// selection removes the matching rows.
        /// </summary>
        static void ReplaceWithSelectedCols(List<PreviewItem> basketItems, PreviewItem basketSelectedItem, List<FeedFields> selectedCols)
        {
            List<PreviewItem> newRows = new List<PreviewItem>();
            foreach (var row in basketItems)
            {
                if (row.Equals(basketSelectedItem))
                {
                    foreach (var selCol in selectedCols)
                    {
                        // The first of these type checks that matches decides which copy
                        // constructor is used; a type matching neither is copied as a plain
                        // PreviewItem.
                        if (basketSelectedItem is BasketControlRow)
                        {
                            var newRow = new BasketControlRow(basketSelectedItem as BasketControlRow);
                            newRow.SetSelectedCol(selCol.fieldDisplayName);

                            newRows.Add(newRow);
                        }
                        else if (basketSelectedItem is RootPreviewItem)
                        {
                            var newRow = new RootPreviewItem(basketSelectedItem as RootPreviewItem);
                            newRow.SetSelectedCol(selCol.fieldDisplayName);

                            newRows.Add(newRow);
                        }
                        else
                        {
                            var newRow = new PreviewItem(basketSelectedItem);
                            newRow.SetSelectedCol(selCol.fieldDisplayName);

                            newRows.Add(newRow);
                        }
                    }
                }
                else
                {
                    newRows.Add(row);
                }
            }

            basketItems.Clear();
            basketItems.AddRange(newRows);
        }

        /// <summary>
        /// combine the three list
        /// </summary>
        /// <param name="itemGroups"></param>
        /// <returns></returns>
        private static List<PreviewItem> MergeBack(List<List<PreviewItem>> itemGroups)
        {
            // Concatenates the groups in list order; empty groups add nothing.
            var newItems = new List<PreviewItem>();
            foreach (var items in itemGroups)
            {
                foreach (var item1 in items)
                {
                    newItems.Add(item1);
                }
            }
            return newItems;
        }

        /// <summary>
        /// Looks first for a row equal to the item, and only if none exists takes the first row
        /// sharing its symbol; returns -1 when neither is found.
        /// </summary>
        static int FindBasketIndex(List<PreviewItem> items, PreviewItem item)
        {
            int iIndex = -1;

            int ii = 0;
            foreach (var row in items)
            {
                if (row.Equals(item))
                {
                    iIndex = ii;
                    break;
                }
                ii++;
            }
            if (iIndex == -1)
            {
                ii = 0;
                foreach (var row in items)
                {
                    if (row.ShareSameSymbol(item))
                    {
                        iIndex = ii;
                        break;
                    }
                    ii++;
                }
            }

            return iIndex;
        }
    }
}
