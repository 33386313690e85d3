/*
 * Looks up economic indicators by a typed key and feeds the results into a shared candidate list.
 * Indicator holds one record parsed from the server's JSON array, and getIndicatorbyKey splits the
 * key, queries the server and filters the array. QueryIndicatorTask is a single shared instance:
 * it collects keys from addSearch and, on a 500 ms dispatcher timer, starts a
 * SingleQueryIndicatorWorker for only the latest key. Each worker carries a rising sequence
 * number. It writes its results into Items only while EconomicSearchViewModel.SearchIndex is still
 * below that number, so answers to superseded searches are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using System.ComponentModel;

using MIMICWPFLib.ViewModel;
using ExcelAddIn.UI.Investments.Models;
using ExcelAddIn.Utils;
using Newtonsoft.Json.Linq;
using MIMICShared;
using ExcelAddIn.UI.EconomicData.Models;


namespace ExcelAddIn.UI.EconomicData.Utils
{ 
    public class Indicator
    {
        /// <summary>
        /// JSON property names read from each array element by parseIndicatorResponse; mimSymbol
        /// fills Name and exchange fills Exchange.
        /// </summary>
        private static readonly string ID_NAME = "mimSymbol";
        private static readonly string ID_SOURCE = "exchange";
        private static readonly string ID_DESC = "description";
        private static readonly string ID_SERIES = "seriesId";

        private string name;
        private string desc;
        private string exchange;
        private string seriesId;

        public Indicator()
        {

        }
        public Indicator(string name, string desc, string exchange, string seriesId)
        {
            this.name = name;
            this.desc = desc;
            this.exchange = exchange;
            this.seriesId = seriesId;
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }
        public string Desc
        {
            get
            {
                return desc;
            }
            set
            {
                this.desc = value;
            }
        }

        public string Exchange
        {
            get
            {
                return exchange;
            }
            set
            {
                this.exchange = value;
            }
        }

        public string SeriesId
        {
            get
            {
                return seriesId;
            }
            set
            {
                this.seriesId = value;
            }
        }

        /// <summary>
        /// Set by parseIndicatorResponse from getKey at parse time; it is not recomputed when Name
        /// or SeriesId change later.
        /// </summary>
        public string Key
        {
            get;set;
        }

        /// <summary>
        /// Builds "Name|SeriesId", e.g. Name "ABC" and SeriesId "42" give "ABC|42"; if either is
        /// null or empty the key is the empty string.
        /// </summary>
        public string getKey()
        {
            string key = "";
            if (!String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(SeriesId))
            {
                key = Name + "|" + seriesId;
            }
            return key;
        }

        /// <summary>
        /// Returns the property's JSON text, or "" when the element lacks it, so parsed indicator
        /// fields are never null.
        /// </summary>
        private static string getProperty(JObject indi, string propertyName)
        {
            if (indi[propertyName] == null)
                return "";
            return indi[propertyName].ToString();
        }

        /// <summary>
        /// If an element's exchange or name equals the requested one case-insensitively, only that
        /// first matching element is returned; otherwise every element is returned in server order.
        /// A response that fails to parse is logged, and whatever was collected before the failure
        /// is returned.
        /// </summary>
        private static List<Indicator> parseIndicatorResponse(string response, string exchange, string name)
        {
            List<Indicator> indicators = new List<Indicator>();

            try
            {
                JArray jSecs = JArray.Parse(response);
                for (int i = 0; i < jSecs.Count; i++)
                {
                    JObject jIndi = (JObject)jSecs[i];
                    Indicator indi = new Indicator();
                    indi.Name = getProperty(jIndi, ID_NAME);
                    indi.SeriesId = getProperty(jIndi, ID_SERIES);
                    indi.Desc = getProperty(jIndi, ID_DESC);
                    indi.Key = indi.getKey();
                    indi.Exchange = getProperty(jIndi, ID_SOURCE);
                    
                    // An empty exchange or name never matches, so a key without ":" or ";" returns
                    // the full list.
                    if ( (isMatch(exchange, indi.Exchange) || isMatch(name, indi.Name)))
                    {
                        // Drops the non-matching elements gathered so far and stops reading, so
                        // later elements are ignored.
                        indicators.Clear();
                        indicators.Add(indi);
                        break;
                    }
                    else
                        indicators.Add(indi);
                }
            }
            catch (Exception ex)
            {
                Helper.LogDebug(String.Format("Error occured while parse json string {0}, {1}", response, ex.Message));
            }

            return indicators;
        }
        /// <summary>
        /// Case-insensitive equality by upper-casing both strings; false whenever either side is
        /// null or empty.
        /// </summary>
        private static bool isMatch(string input, string dest)
        {
            if (String.IsNullOrEmpty(input) || String.IsNullOrEmpty(dest))
                return false;
            if (input.ToUpper().CompareTo(dest.ToUpper()) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Splits an input like "SRC:ABC;XYZ" into exchange "SRC", lookup key "ABC" and name "XYZ".
        /// Only the part between the first ":" and the following ";" is sent to the server. Without
        /// ":" the exchange is empty, and without ";" the name is empty.
        /// </summary>
        public static List<Indicator> getIndicatorbyKey(string key)
        {
            string exchange = "";
            if (key.Contains(":"))
            {
                exchange = key.Substring(0, key.IndexOf(":"));
                key = key.Substring(key.IndexOf(":") + 1);
            }
            string name = "";
            if (key.Contains(";"))
            {
                name = key.Substring(key.IndexOf(";") + 1);
                key = key.Substring(0, key.IndexOf(";"));
            }

            string indiInfo = ServerAction.QueryIndicatorbyKey(key);
            return parseIndicatorResponse(indiInfo, exchange, name);
        }
        

    }



    class QueryIndicatorTask
    {
        private static QueryIndicatorTask _controller;
        /// <summary>
        /// Counts consecutive ticks that found an empty queue; any tick with pending keys resets it
        /// to zero.
        /// </summary>
        private int timerCount = 0;
        /// <summary>
        /// Sequence number given to each worker. It starts from the view model's current
        /// SearchIndex and is incremented before each new worker, so later searches carry higher
        /// numbers.
        /// </summary>
        private int index = 0;
        public ObservableCollection<Indicator> Items { get; set; }
        static QueryIndicatorTask()
        {
            _controller = new QueryIndicatorTask();
        }
        public static QueryIndicatorTask getInstance()
        {
            return _controller;
        }

        private readonly object searchlocker = new object();
        Queue<string> searchQueue = new Queue<string>();
        DispatcherTimer timer = new DispatcherTimer();
        List<SingleQueryIndicatorWorker> workers = new List<SingleQueryIndicatorWorker>();

        private QueryIndicatorTask()
        {
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += new EventHandler(timer_Tick);

            index = EconomicSearchViewModel.SearchIndex;
        }
        /// <summary>
        /// Each tick either searches or, on the eleventh consecutive idle tick (about 5.5 s at 500
        /// ms), stops the timer and drops the worker list; addSearch restarts it.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if(searchQueue.Count == 0)
                timerCount++;
            else
                timerCount = 0;
            //if no search in 5s, stop timer
            if(timerCount > 10)
            {
                timer.Stop();
                workers.Clear();
            }
            else
 	            doSearch();
        }
        /// <summary>
        /// Only the most recently queued key is searched. Keys queued earlier within the same tick
        /// are discarded, so fast typing triggers at most one query per tick.
        /// </summary>
        private void doSearch()
        {
            if (searchQueue.Count > 0)
            {
                string searchKey = "";
                lock (searchlocker)
                {
                    searchKey = searchQueue.Last();
                    searchQueue.Clear();
                }

                SingleQueryIndicatorWorker worker;
                string key = "" + searchKey;

                // An empty key still empties the queue but starts no worker and does not advance
                // index.
                if (String.IsNullOrEmpty(searchKey))
                {
                    return;
                }

                worker = new SingleQueryIndicatorWorker(key, ++index, Items);
                workers.Add(worker);
            }
        }
        /// <summary>
        /// Queues the key under the lock and starts the timer if idle, so the key is searched on
        /// the next tick rather than immediately.
        /// </summary>
        public void addSearch(string key)
        {
            lock (searchlocker)
            {
                searchQueue.Enqueue(key);
            }
            if (!timer.IsEnabled)
                timer.Start();
        }

        /// <summary>
        /// Blocking alternative to addSearch that runs the lookup on the calling thread; an empty
        /// or null key returns an empty list without a server call.
        /// </summary>
        public List<Indicator> DoSynchronizedSearch(string key)
        {
            if(String.IsNullOrEmpty(key))
                return new List<Indicator>();
            return Indicator.getIndicatorbyKey(key);
        }
    }

    
    class SingleQueryIndicatorWorker
    {
        BackgroundWorker bgWorker = new BackgroundWorker();
        private int index;
        List<Indicator> result = new List<Indicator>();
        ObservableCollection<Indicator> items;
        string key = "";
        public SingleQueryIndicatorWorker(string key, int index, ObservableCollection<Indicator> items)
        {
            this.key = key;
            this.index = index;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
            this.items = items;

            searchKey();
        }
        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            doSearch();
        }
        /// <summary>
        /// Runs on a thread-pool thread. If SearchIndex has already reached this worker's number, a
        /// newer search exists and the server call is skipped, leaving result empty.
        /// </summary>
        private void doSearch()
        {
            if (String.IsNullOrEmpty(key))
                return;

            if (EconomicSearchViewModel.SearchIndex >= index)
            {
                // CancelAsync only sets the pending flag, so the completed handler still runs; its
                // own index check keeps stale results out.
                bgWorker.CancelAsync();
                return;
            }

            result = Indicator.getIndicatorbyKey(key);
        }
        /// <summary>
        /// Runs on the thread that started the worker. The check is repeated because a newer search
        /// may have begun during the query; e.g. worker 7 finishing after SearchIndex became 7 is
        /// discarded.
        /// </summary>
        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            if (EconomicSearchViewModel.SearchIndex < index)
            {
                CommonOptions.UpdateCandidateOptionItems(items, result);
            }
        }
        private void searchKey()
        {
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }

        }
    }


}
