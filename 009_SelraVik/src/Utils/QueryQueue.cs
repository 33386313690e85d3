/*
 * Debounces queries per named channel. AddSearch enqueues a QueryBase under a string key and
 * starts a 500 ms DispatcherTimer. On each tick DoSearch takes only the newest query for every
 * key, drops the older ones, cancels the task last created for that key and wraps the new query in
 * a QueryTask. A single shared instance, reached through getInstance, holds the pending queues and
 * one task per key. The public string constants are the keys callers use, so a request supersedes
 * only requests under the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace SelraVik.Utils
{
    public class QueryQueue
    {

        /// <summary>
        /// Pending queries per key. A queue is emptied when drained, but its key stays in the
        /// dictionary.
        /// </summary>
        private Dictionary<string, Queue<QueryBase>> queries = new Dictionary<string, Queue<QueryBase>>();
        /// <summary>
        /// Guards queries between AddSearch and the drain in DoSearch.
        /// </summary>
        private readonly object locker = new object();
        public static readonly string MP_QUERY_SOURCEFEED = "MP_CURVE_QUERY_SOURCEFEED";
        public static readonly string MP_QUERY_UPDATEUOMCURRENCY = "MP_QUERY_UPDATEUOMCURRENCY";
        public static readonly string MP_QUERY_SOURCEFEED_CURVE = "MP_QUERY_SOURCEFEED_CURVE";
        public static readonly string MP_TIMESERIES_SEARCH_SYMBOLS = "MP_TIMESERIES_SEARCH_SYMBOLS";
        public static readonly string MP_TIMESERIES_QUERY_SYMBOL = "MP_TIMESERIES_QUERY_SYMBOL";
        public static readonly string MP_TIMESERIES_SUBMIT = "MP_TIMESERIES_SUBMIT";
        public static readonly string MP_TIMESERIES_PREVIEW_GET_DATA = "MP_TIMESERIES_PREVIEW_GET_DATA";
        public static readonly string MP_TIMESERIES_PREVIEW_GET_META = "MP_TIMESERIES_PREVIEW_GET_META";
        public static readonly string MP_TIMESERIES_QUICK_SEARCH = "MP_TIMESERIES_QUICK_SEARCH";
        public static readonly string MP_TIMESERIES_GET_MULTI_META_DATA = "MP_TIMESERIES_GET_MULTI_META_DATA";
        public static readonly string MP_TIMESERIES_DATA_PROFILE_UPLOAD = "MP_TIMESERIES_DATA_PROFILE_UPLOAD";
        public static readonly string MP_TIMESERIES_DATA_PROFILE_DOWNLOAD= "MP_TIMESERIES_DATA_PROFILE_DOWNLOAD";
        public static readonly string MP_TIMESERIES_DATA_PROFILE_DETAIL_DOWNLOAD = "MP_TIMESERIES_DATA_PROFILE_DETAIL_DOWNLOAD";
        public static readonly string MP_TIMESERIES_DATA_PROFILE_DELETE= "MP_TIMESERIES_DATA_PROFILE_DELETE";
        public static readonly string MP_CURVE_DATA_PROFILE_UPLOAD = "MP_CURVE_DATA_PROFILE_UPLOAD";
        public static readonly string MP_CURVE_DATA_PROFILE_DOWNLOAD = "MP_CURVE_DATA_PROFILE_DOWNLOAD";
        public static readonly string MP_CURVE_DATA_PROFILE_DETAIL_DOWNLOAD = "MP_CURVE_DATA_PROFILE_DETAIL_DOWNLOAD";
        public static readonly string MP_CURVE_DATA_PROFILE_DELETE = "MP_CURVE_DATA_PROFILE_DELETE";
        public static readonly string MP_CURVE_SEARCH = "MP_CURVE_SEARCH";
        public static readonly string MP_CURVE_QUICK_SEARCH = "MP_CURVE_QUICK_SEARCH";
        public static readonly string MP_CURVE_SELECTFEED = "MP_CURVE_SELECTFEED";
        public static readonly string MP_CURVE_SUBMIT = "MP_CURVE_SUBMIT";
        public static readonly string MP_CURVE_PREVIEW_GET_DATA = "MP_CURVE_PREVIEW_GET_DATA";
        public static readonly string MP_QUERY_SOURCEFEED_UPLOAD = "MP_QUERY_SOURCEFEED_UPLOAD";
        public static readonly string MP_UPLOAD = "MP_UPLOAD";
        public static readonly string MP_UPLOAD_CHECK_STATUS = "MP_UPLOAD_CHECK_STATUS";
        

        /// <summary>
        /// Latest task per key, kept so that the next query under that key can cancel it.
        /// </summary>
        Dictionary<string, QueryTask> tasks = new Dictionary<string, QueryTask>();
        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher of the thread that created the singleton.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Counts consecutive ticks that find no keys in queries, and is reset to 0 on any tick
        /// that finds one.
        /// </summary>
        int timerTick = 0;
        static readonly int MAX_IDLE_LOOP = 120; //stop timer after n seconds of idle;
        static readonly double TIMER_INTERVAL = 500; // milliseconds

        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        private static readonly QueryQueue _queryQueue = new QueryQueue();

        public static QueryQueue getInstance() {
            return _queryQueue;
        }
        /// <summary>
        /// Only configures the timer; AddSearch starts it.
        /// </summary>
        private QueryQueue()
        {
            timer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
            timer.Tick +=new EventHandler(timer_Tick);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (queries.Count == 0) {
                timerTick++;
            } else {
                timerTick = 0;
            }

            if (timerTick > MAX_IDLE_LOOP && queries.Count != 0)
            {
                timer.Stop();
                return;
            }

            DoSearch();            
        }
        
        /// <summary>
        /// Adds under the lock and creates the queue for a new key. The timer is started if it is
        /// not running, so the query is picked up on a following 500 ms tick.
        /// </summary>
        public void AddSearch(string key, QueryBase queryBase) {
            
            lock (locker)
            {
                Queue<QueryBase> queue = null;
                if (queries.ContainsKey(key))
                {
                    queue = queries[key];
                } else {
                    queue = new Queue<QueryBase>();
                    queries[key] = queue;
                }
                queue.Enqueue(queryBase);
            }

            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }

        /// <summary>
        /// Example: three AddSearch calls with MP_CURVE_SEARCH before a tick leave a queue of
        /// three. Only the third becomes a task, and the first two are discarded without running.
        /// </summary>
        private void DoSearch()
        {
            if (queries.Count > 0)
            {
                QueryBase item = null;
                lock (locker)
                {
                    foreach (string key in queries.Keys) {
                        Queue<QueryBase> queue = queries[key];                        
                        if (queue != null && queue.Count > 0)
                        {                            
                            // Queue is first-in first-out, so its last element is the most
                            // recently added query.
                            item = queue.Last<QueryBase>();
                            queue.Clear();
                            if (item != null)
                            {
                                QueryTask task = null;
                                if (tasks.ContainsKey(key)) { 
                                    task = tasks[key];
                                    if (task != null) {
                                        // The superseded task is cancelled before its replacement
                                        // is stored, so only one task per key is tracked.
                                        task.CancelAsync();
                                    }
                                }
                                task = new QueryTask(item);
                                tasks[key] = task;
                            }
                        }
                    }
                }
            }
        }

    }
}
