/*
 * Backs a dismissible notification bar. Its text properties and visibility flag raise change
 * notifications for binding, while Symbol and type are set without them. RemedyCommand acts on the
 * stored command type: it publishes a RemoveFromBasket event for the symbol and then a search for
 * it, or only the search, and finally hides the bar. Other command types just hide the bar, and
 * HideCommand only hides it.
 */
using System;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using MIMICShared.Images;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Model;

namespace MIMICWPFLib.ViewModel
{
    public class NotificationViewModel : MIMICViewModel, INotificationViewModel
    {
        string symbol;
        string result;
        string question;
        string remedyCommandText;
        bool showNotificationBar;

        CommandType commandtype;

        IEventAggregator eventAggregator;

#region UI Properties

        /// <summary>
        /// Strings start empty and the bar starts hidden. When this class is resolved through the
        /// container, the aggregator is the shared instance registered for the main window.
        /// </summary>
        public NotificationViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            question = result = remedyCommandText = String.Empty;
            showNotificationBar = false;

            RemedyCommand = new DelegateCommand<object>(DoCommand);
            HideCommand = new DelegateCommand<object>(DoClose);
        }

        public string Question { get { return question; } set { question = value; OnPropertyChanged("Question"); } }

        public string Result { get { return result; } set { result = value; OnPropertyChanged("Result"); } }

        public string RemedyCommandText { get { return remedyCommandText; } set { remedyCommandText = value; OnPropertyChanged("RemedyCommandText"); } }

        public bool ShowNotificationBar { get { return showNotificationBar; } set { showNotificationBar = value; OnPropertyChanged("ShowNotificationBar"); } }

        public string Symbol { get { return symbol; } set { symbol = value; } }

        public string CloseImageFilePath { get { return ImageHelper.CloseImageFilePath; } }

        public CommandType type { get { return commandtype; } set { commandtype = value; } } 

#endregion

        public DelegateCommand<object> RemedyCommand { get; private set; }
        public DelegateCommand<object> HideCommand { get; private set; }

        private void DoClose(object obj)
        {
            ShowNotificationBar = false;
        }

        /// <summary>
        /// Symbol should be set before the command runs, because both published events carry it.
        /// </summary>
        private void DoCommand(object obj)
        {
            switch(commandtype)
            {
                case CommandType.removesearch:
                    eventAggregator.GetEvent<RemoveFromBasket>().Publish(Symbol);
                    Search();
                    break;
                case CommandType.search:
                    Search();
                    break;
            }
            DoClose(null);
        }

        /// <summary>
        /// Sends a plain search for the current symbol to subscribers of SearchUIEvent.
        /// </summary>
        private void Search()
        {
            var search = new SearchParameter();
            search.Text = Symbol;
            search.Type = SearchType.Search;

            // publish the message to the event service
            eventAggregator.GetEvent<SearchUIEvent>().Publish(search);
        }
    }
}
