/*
 * Edits the parameters of several RelInfoComplete items at once. For two or more items,
 * InitCommonValues and BuildUOMandCurr compute the columns, units and currencies all items share
 * as sorted set intersections. They pick default selections by writing the backing fields, so
 * nothing is pushed to the items. Only assigning a SelectedCommon property through its setter
 * copies the value into each item's RelParams. A ColumnName change on any item's RelParams
 * rebuilds the unit and currency lists. Handle_Close detaches the handlers that AddItem attaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation;
using Microsoft.Practices.Composite.Presentation.Commands;
using MIMICWPFLib.Infrastructure;
using System.Collections.ObjectModel;
using MIMICShared.Model;

namespace MIMICWPFLib.ViewModel
{
    public class RelInfoConfigViewModel : MIMICViewModel
    {
        private ObservableCollection<RelInfoComplete> relInfos;
        private IUnityContainer unityContainer;
        private IEventAggregator eventAggregator;
        private ObservableCollection<String> commonColumns = new ObservableCollection<String>();
        /// <summary>
        /// The four common selections. InitCommonValues and BuildUOMandCurr write these fields
        /// directly to set defaults without triggering the push to every item that the setters
        /// perform.
        /// </summary>
        private String selectedCommonColumn;
        private String selectedCommonTimeUnit;
        private String selectedCommonUOM;
        private String selectedCommonCurr;
        private ObservableCollection<String> commonUOMList;
        private ObservableCollection<String> commonCurrList;
        
        public RelInfoConfigViewModel(IUnityContainer container)
        {
            unityContainer = container;
            eventAggregator = unityContainer.Resolve<IEventAggregator>();
            relInfos = new ObservableCollection<RelInfoComplete>();
            // RelInfos is still empty here, so the setter's push to every item has nothing to
            // update; only the field is set and the notification raised.
            SelectedCommonColumn = relInfo.allTimeUnits[0];
        }

        public void ClearItems()
        {
            // The handlers added by AddItem stay attached to the removed items; Handle_Close
            // reaches only items still in relInfos, so it has to run before clearing to detach
            // them.
            relInfos.Clear();
        }

        public void AddItem(RelInfoComplete item)
        {
            relInfos.Add(item);
            // Each added item is watched so that a column change on it refreshes the common unit
            // and currency lists.
            item.RelParams.PropertyChanged += RelParams_PropertyChanged;
        }

        void RelParams_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matches the property name in any letter case.
            if (e.PropertyName.Equals("columnname", StringComparison.InvariantCultureIgnoreCase))
            {
                /* when the column name is changed for this relinfo, we should update the UOM and curr common list */
                BuildUOMandCurr();
            }
        }

        public ObservableCollection<RelInfoComplete> RelInfos
        {
            get
            {
                return relInfos;
            }
            set
            {
                // Replacing the collection attaches no handlers to its items; only AddItem does
                // that.
                relInfos = value;
                OnPropertyChanged("RelInfos");
            }
        }

        public ObservableCollection<String> CommonColumns
        {
            get
            {
                return commonColumns;
            }
            set
            {
                commonColumns = value;
                OnPropertyChanged("CommonColumns");
            }
        }

        public String SelectedCommonColumn
        {
            get 
            { 
                return selectedCommonColumn; 
            }
            set
            {
                // Notification fires only on a real change, but the value is pushed to every item
                // on every assignment, so selecting the same column again still overwrites columns
                // set on single items.
                if (selectedCommonColumn != value)
                {
                    selectedCommonColumn = value;
                    OnPropertyChanged("SelectedCommonColumn");
                }

                SetColumnForAllRels(value);
            }
        }

        public void InitCommonValues()
        {
            // With fewer than two items CommonColumns and the selections keep their previous
            // values.
            if (!ShowApplyAllSetting)
                return;
            HashSet<String> retList = new HashSet<String>();
            bool seeded = false;

            // Items before the first one with HasRelationHeavy are skipped; that item seeds the
            // set and each later item is intersected, adding an empty set if it lacks
            // HasRelationHeavy. Columns {a,b,c}, then {b,c}, then a non-heavy item give {b,c} and
            // then {}.
            foreach (RelInfoComplete relInfo in RelInfos)
            {
                if (!seeded)
                {
                    if (relInfo.HasRelationHeavy)
                    {
                        seeded = true;
                        foreach (relCol col in relInfo.RelInfo.Columns)
                        {
                            retList.Add(col.cName);
                        }
                    }
                    continue;
                }

                HashSet<string> newCt = new HashSet<string>();
                if (relInfo.HasRelationHeavy)
                {
                    foreach (relCol col in relInfo.RelInfo.Columns)
                    {
                        newCt.Add(col.cName);
                    }
                }

                retList.IntersectWith(newCt);
            }

            List <String> t = retList.ToList();
            t.Sort();
            CommonColumns = new ObservableCollection<String>(t);
 
            // Defaults to the alphabetically first common column, then prefers the first item's
            // current column if it is common; with no common column the previous selection stays.
            if (CommonColumns.Count > 0) 
            { 
                selectedCommonColumn = CommonColumns[0];
            }

            if (relInfos.Count > 0)
            {
                int ix = -1;
                if (relInfos[0] != null && relInfos[0].RelParams != null)
                    ix = CommonColumns.IndexOf(relInfos[0].RelParams.ColumnName);
                if (ix != -1)
                    selectedCommonColumn = CommonColumns[ix];
                // The time unit comes from the first item alone, whatever the others use.
                selectedCommonTimeUnit = RelInfos[0].RelParams.TimeUnit;
            }
            // Raised here because the fields above were set without their setters.
            OnPropertyChanged("SelectedCommonColumn");
            OnPropertyChanged("SelectedCommonTimeUnit");

            BuildUOMandCurr();
        }

        public ObservableCollection<String> CommonTimeUnit
        {
            get
            {
                // The full shared list from relInfo.allTimeUnits; time units are not intersected
                // across items.
                return relInfo.allTimeUnits;
            }
        }
        public String SelectedCommonTimeUnit
        {
            get
            {
                return selectedCommonTimeUnit;
            }
            set
            {
                if (selectedCommonTimeUnit != value)
                {
                    selectedCommonTimeUnit = value;
                    OnPropertyChanged("SelectedCommonTimeUnit");
                }

                SetTimeUnitForAllRels(value);
            }
        }

        public Boolean ShowApplyAllSetting
        {
            // InitCommonValues and BuildUOMandCurr return at once unless this is true.
            get { return (relInfos.Count > 1); }
        }

        private void SetTimeUnitForAllRels(String timeunit)
        {
            // Null or empty values are ignored, here and in the three setters below, so an empty
            // selection leaves every item unchanged.
            if (String.IsNullOrEmpty(timeunit))
                return;

            foreach (RelInfoComplete relInfo in RelInfos)
            {
                relInfo.RelParams.TimeUnit = timeunit;
            }
        }

        private void SetColumnForAllRels(String column)
        {
            if (String.IsNullOrEmpty(column))
                return;
            foreach (RelInfoComplete relInfo in RelInfos)
            {
                relInfo.RelParams.ColumnName = column;
            }
        }

        private void SetUnitForAllRels(String unit)
        {
            if (String.IsNullOrEmpty(unit))
                return;
            foreach (RelInfoComplete relInfo in RelInfos)
            {
                relInfo.RelParams.BaseUnit = unit;
            }
        }

        private void SetCurrForAllRels(String curr)
        {
            if (String.IsNullOrEmpty(curr))
                return;
            foreach (RelInfoComplete relInfo in RelInfos)
            {
                relInfo.RelParams.Currency = curr;
            }
        }

        private void BuildUOMandCurr()
        {
            if (!ShowApplyAllSetting)
                return;
            HashSet<String> retListU = new HashSet<String>();
            HashSet<String> retListC = new HashSet<String>();
            bool seededLists = false;
            foreach (RelInfoComplete relInfo in RelInfos)
            {
                // The first series seeds both sets. So if an intersection becomes
                // empty, it stays empty for later series.
                if (!seededLists)
                {
                    foreach (String s in relInfo.BaseUnitList)
                    {
                        retListU.Add(s);
                    }
                }
                else
                {
                    HashSet<String> newCt = new HashSet<String>();
                    foreach (String s in relInfo.BaseUnitList)
                    {
                        newCt.Add(s);
                    }
                    retListU.IntersectWith(newCt);
                }

                if (!seededLists)
                {
                    foreach (String s in relInfo.Currencylist)
                    {
                        retListC.Add(s);
                    }
                }
                else
                {
                    HashSet<String> newCt = new HashSet<String>();
                    foreach (String s in relInfo.Currencylist)
                    {
                        newCt.Add(s);
                    }
                    retListC.IntersectWith(newCt);
                }

                seededLists = true;
            }
            // Sorted copies replace the bound collections through their setters, so views get new
            // lists with change notification.
            List<String> t = retListU.ToList();
            t.Sort();
            CommonUOMList = new ObservableCollection<String>(t);

            List<String> c = retListC.ToList();
            c.Sort();
            CommonCurrList = new ObservableCollection<String>(c);

            // Defaults are the alphabetically first unit and currency, set through the fields so
            // nothing is written to the items; an empty list keeps the previous selection.
            if (CommonUOMList.Count > 0)
            {
                selectedCommonUOM = CommonUOMList[0];
            }

            if (CommonCurrList.Count > 0)
            {
                selectedCommonCurr = CommonCurrList[0];
            }

            OnPropertyChanged("SelectedCommonUOM");
            OnPropertyChanged("SelectedCommonCurr");

        }

        public String SelectedCommonUOM
        {
            get
            {
                return selectedCommonUOM;
            }
            set
            {
                // As with the column, the value is pushed to every item even when unchanged.
                if (selectedCommonUOM != value)
                {
                    selectedCommonUOM = value;
                    OnPropertyChanged("SelectedCommonUOM");
                }

                SetUnitForAllRels(value);
            }
        }

        public String SelectedCommonCurr
        {
            get
            {
                return selectedCommonCurr;
            }
            set
            {
                // Unchanged values are still pushed to every item.
                if (selectedCommonCurr != value)
                {
                    selectedCommonCurr = value;
                    OnPropertyChanged("SelectedCommonCurr");
                }

                SetCurrForAllRels(value);
            }
        }

        public ObservableCollection<String> CommonUOMList
        {
            get
            {
                return commonUOMList;
            }
            set
            {
                commonUOMList = value;
                OnPropertyChanged("CommonUOMList");
            }
        }

        public ObservableCollection<String> CommonCurrList
        {
            get
            {
                return commonCurrList;
            }
            set
            {
                commonCurrList = value;
                OnPropertyChanged("CommonCurrList");
            }
        }

        public void Handle_Close()
        {
            // Only items currently in relInfos are detached; items dropped earlier by ClearItems
            // keep their handler.
            foreach (RelInfoComplete relInfo in relInfos)
            {
                relInfo.RelParams.PropertyChanged -= RelParams_PropertyChanged;
            }
        }

    }
}
