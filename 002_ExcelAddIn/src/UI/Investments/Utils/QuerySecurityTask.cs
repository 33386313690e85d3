/*
 * Runs security searches by key in the background while a user types. addSearch queues keys and
 * starts a 500 ms DispatcherTimer. Each tick takes only the newest queued key, drops the rest, and
 * starts a SingleQuerySecurityWorker stamped with the next search index. A worker searches on a
 * BackgroundWorker and, when done, pushes its results into the shared Items collection only if
 * SecurityDPTS.SearchIndex is still below its stamp. After more than ten consecutive idle ticks,
 * the timer stops and the worker list is cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using ExcelAddIn.UI.Investments.Models;
using ExcelAddIn.Utils;

namespace ExcelAddIn.UI.Investments.Utils
{
    // Implements Singleton Pattern
    internal class QuerySecurityTask
    {
        // Created in static constructor, hence fully @thread-safe
        private static QuerySecurityTask _controller;

        /// <summary>
        /// Set by the caller before searches start; every worker receives this same collection to
        /// update.
        /// </summary>
        public ObservableCollection<Security> Items { get; set; }

        // Explicit static constructor
        static QuerySecurityTask()
        {
            _controller = new QuerySecurityTask();
        }

        private readonly object searchlocker = new object();
        private Queue<string> searchQueue = new Queue<string>();
        private DispatcherTimer timer = new DispatcherTimer();
        //store all works
        private List<SingleQuerySecurityWorker> workers = new List<SingleQuerySecurityWorker>();

        //synchronize work id, bigger one has high priority
        private int index;
        private int timerCount;
        private QuerySecurityTask()
        {
            this.timer.Interval = TimeSpan.FromMilliseconds(500);
            this.timer.Tick += timer_Tick;

            // Numbering starts from the shared search index, so the first worker gets SearchIndex
            // + 1.
            index = SecurityDPTS.SearchIndex;
        }

        public static QuerySecurityTask getInstance()
        {
            return _controller;
        }

        /// <summary>
        /// Bypasses the queue and timer and runs the search on the calling thread; an empty key
        /// gives an empty list.
        /// </summary>
        public List<Security> doSynchronizedSearch(string key)
        {
            if (string.IsNullOrEmpty(key))
                return new List<Security>();
            return Security.getSecuritiesbyKey(key);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Counts consecutive ticks with nothing queued; any queued key resets the count to
            // zero.
            if (searchQueue.Count == 0)
                timerCount++;
            else
                timerCount = 0;
            // With a 500 ms interval, the timer stops on the eleventh idle tick, about 5.5 seconds
            // after the last key was taken.
            if (timerCount > 10)
            {
                timer.Stop();
                workers.Clear();
                return;
            }
            doSearch();
        }

        public void addSearch(string key)
        {
            lock (searchlocker)
            {
                searchQueue.Enqueue(key);
            }
            // Started only here; the IsEnabled check keeps repeated calls from restarting it.
            if (!this.timer.IsEnabled)
            {
                this.timer.Start();
            }
        }

        private void doSearch()
        {
            if (searchQueue.Count > 0)
            {
                string key = "";
                lock (searchlocker)
                {
                    // Keys queued between ticks collapse to the newest one: "a", "ab" and "abc"
                    // within one interval yield a single search for "abc".
                    key = searchQueue.Last();
                    searchQueue.Clear();
                }
                if (string.IsNullOrEmpty(key))
                    return;
                // The worker starts its search from its own constructor; adding it to workers only
                // keeps a reference to it.
                SingleQuerySecurityWorker worker = new SingleQuerySecurityWorker(key, ++index, Items);
                workers.Add(worker);
            }
        }

    }

    class SingleQuerySecurityWorker
    {
        private BackgroundWorker bgWorker = new BackgroundWorker();

        private List<Security> result = new List<Security>();

        private int index;

        private string key = "";

        private ObservableCollection<Security> items;

        public SingleQuerySecurityWorker(string key, int index, ObservableCollection<Security> items)
        {
            this.key = key;
            this.index = index;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
            this.items = items;
            searchKey();
        }

        private void doSearch()
        {
            if (string.IsNullOrEmpty(key))
                return;

            // If the shared index has reached this worker's stamp, the search is skipped and
            // result stays empty.
            if (SecurityDPTS.SearchIndex >= index)
            {
                bgWorker.CancelAsync();
                return;
            }

            result = Security.getSecuritiesbyKey(key);
        }

        private void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            doSearch();
        }

        private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
        {
            // Results are applied only while no search with an equal or higher index has been
            // recorded; otherwise they are discarded.
            if (SecurityDPTS.SearchIndex < index)
            {
                CommonOptions.UpdateCandidateOptionItems(items, result);
            }
        }

        private void searchKey()
        {
            // A BackgroundWorker cannot be started while it is busy, so the call is guarded.
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        public List<Security> getResult()
        {
            return result;
        }
    }
}
