/*
 * Declares the typed events that view models publish and subscribe to through the Composite
 * Presentation event aggregator, plus one static holder for the main window view model. Each event
 * class adds no members; it only fixes the payload type a publisher passes to subscribers of that
 * event. Subscribers get a given event by its class, so each class name is the key that links a
 * publisher to its subscribers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Events;
using MIMICShared.Model;
using MIMICWPFLib.ViewModel;
using MIMICShared.ViewModel;
using DevExpress.Xpf.Core;
using MIMICWPFLib.Model;
using MIMICWPFLib.View;
using MIMICWPFLib.Model.Shortcuts;

namespace MIMICWPFLib.Infrastructure {

    #region Event Definitions
    /// <summary>
    /// The basket events differ only in payload: a single relation item, a batch of items tagged
    /// with a column name, a relInfo, or a RelInfoComplete.
    /// </summary>
    public class AddToBasket : CompositePresentationEvent<RelationItem> { }
    public class AddBulkToBasket : CompositePresentationEvent<IEnumerable<RelationItemWColumnName>> { }
    public class AddToBasketRelationInfo : CompositePresentationEvent<relInfo> { }
    public class AddToBasketWithoutUOM : CompositePresentationEvent<RelInfoComplete> { }
    public class AddToBasketComplete : CompositePresentationEvent<RelInfoComplete> { }

    /// <summary>
    /// Carries the relation to find in the tree.
    /// </summary>
    public class LocateRelationInTree : CompositePresentationEvent<RelationItem> { }

    /// <summary>
    /// Same as LocateRelationInTree, but the payload is any tree node rather than a relation item.
    /// </summary>
    public class LocateTreeModelInTree : CompositePresentationEvent<TreeModelBase> { }

    //Event to subscribe MainViewViewModel to send tabs items to Excel
    public class SubscribeExcelEvent : CompositePresentationEvent<bool>{ }


    /// <summary>
    /// The bool payload is the expander state passed to subscribers.
    /// </summary>
    public class ExpanderStatusEvent : CompositePresentationEvent<bool> { }

    public class PreferencesLoaded : CompositePresentationEvent<UserSettingsViewModel> { }

    public class RemoveFromBasket : CompositePresentationEvent<string> { }//relation name as parameter

    internal class SaveRecentRels : CompositePresentationEvent<Object> { }//object is not really used
    internal class SaveRecentRelsComplete : CompositePresentationEvent<Object> { }//object is not really used

    /// <summary>
    /// SearchEvent carries a search state, while SearchUIEvent carries the search parameters.
    /// </summary>
    public class SearchEvent : CompositePresentationEvent<SearchState>{ }
    public class SearchUIEvent : CompositePresentationEvent<SearchParameter> {}

    //Event to set Active Tab to  a specific Tab in View
    public class SetActiveTab : CompositePresentationEvent<ITabControl> { }

    public class AddTabEvent : CompositePresentationEvent<ITabControl> { }

    public class RemoveTabEvent : CompositePresentationEvent<ITabControl> { }


    #endregion

    #region WPF Helper Methods

    /// <summary>
    /// One static, process-wide reference that any caller can read or replace; it is null until
    /// something assigns it.
    /// </summary>
    public static class WPFHelper {

        static MainWindowViewModel mainWinViewModel;
        public static MainWindowViewModel MainWinViewModel {
            get { return mainWinViewModel; }
            set { mainWinViewModel = value; }
        }
    }

    #endregion
}
