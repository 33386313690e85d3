using System;
using System.ComponentModel;
using MIMICShared;

namespace SelraVik.Utils
{
    /// <summary>
    /// Runs one QueryBase in the background for QueryQueue: Query on a worker thread, progress and
    /// UpdateResults back on the thread that created the task (the UI thread of the queue's timer).
    /// A cancelled task never applies its results.
    /// </summary>
    public class QueryTask : BackgroundWorker
    {
        private readonly QueryBase query;

        public QueryTask(QueryBase query)
        {
            this.query = query;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            query.BgWorker = this;

            DoWork += OnDoWork;
            ProgressChanged += OnProgressChanged;
            RunWorkerCompleted += OnRunWorkerCompleted;
            RunWorkerAsync();
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            query.ManagedQuery();
            if (CancellationPending)
            {
                e.Cancel = true;
            }
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            query.ManagedProgressChanged(e.ProgressPercentage);
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Helper.LogError(string.Format("Error occured while running query {0}, e={1}", query.GetType().Name, e.Error.Message));
            }
            if (e.Cancelled || CancellationPending)
            {
                return;
            }
            query.ManagedUpdateResults();
        }

        /// <summary>
        /// Cancels the query this task runs (closing its progress splash and re-enabling its
        /// window); its results are then dropped.
        /// </summary>
        public new void CancelAsync()
        {
            query.CancelAsync();
        }

        /// <summary>
        /// Detaches the query from this worker and asks the worker to stop, so whatever the query
        /// still returns is dropped.
        /// </summary>
        public void ResetBackgroundWorker()
        {
            ProgressChanged -= OnProgressChanged;
            RunWorkerCompleted -= OnRunWorkerCompleted;
            if (IsBusy)
            {
                base.CancelAsync();
            }
        }
    }
}
