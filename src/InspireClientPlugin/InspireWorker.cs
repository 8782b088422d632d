/*
 * Runs a caller-supplied DoWork handler on a BackgroundWorker and tracks whether it is running
 * through WorkerRunning and two events. Started is raised right after RunWorkerAsync. Stoped is
 * raised either by StopWorker or when the work completes; on completion it is raised only if the
 * flag is still true, so a stop that was already reported is not reported again.
 */
using System;
using System.ComponentModel;

namespace InspireClientPlugin
{
    class InspireWorker
    {
        private BackgroundWorker _inspireBackgroundWorker;

        public bool WorkerRunning { get; set; }

        public event EventHandler WorkerStarted;
        public event EventHandler WorkerStoped;

        protected virtual void onWorkerStarted(EventArgs e)
        {
            WorkerRunning = true;
            EventHandler handler = WorkerStarted;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void onWorkerStoped(EventArgs e)
        {
            WorkerRunning = false;
            EventHandler handler = WorkerStoped;
            if (handler != null)
                handler(this, e);
        }
        public InspireWorker(DoWorkEventHandler doWork)
        {
            _inspireBackgroundWorker = new BackgroundWorker();
            _inspireBackgroundWorker.WorkerReportsProgress = false;
            // StopWorker only requests cancellation; the DoWork handler has to check
            // CancellationPending for the work to end.
            _inspireBackgroundWorker.WorkerSupportsCancellation = true;
            _inspireBackgroundWorker.DoWork += doWork;
            _inspireBackgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                if (WorkerRunning)
                    onWorkerStoped(EventArgs.Empty);
            };
        }


        public void StartWorker()
        {
            // A second StartWorker while the worker is busy does nothing and raises no event.
            if (_inspireBackgroundWorker.IsBusy != true)
            {
                 _inspireBackgroundWorker.RunWorkerAsync();
                onWorkerStarted(EventArgs.Empty);
            }
        }
        public void StopWorker()
        {
            // Cancellation is enabled in the constructor, so this branch always runs and Stoped
            // fires at once, before the work has actually ended.
            if (_inspireBackgroundWorker.WorkerSupportsCancellation == true)
            {
                _inspireBackgroundWorker.CancelAsync();
                onWorkerStoped(EventArgs.Empty);
            }
        }
    }  
}
