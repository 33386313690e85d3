/*
 * Adapts a Task<object> to Excel-DNA's IExcelObservable so that an async result can reach Excel
 * through an observer. Subscribe reads the task's status. A finished task is reported at once. An
 * unfinished task gets a continuation that reports the same way when it ends. Success sends one
 * OnNext and then OnCompleted, while a fault or a cancellation sends only OnError.
 */
using ExcelDna.Integration;
using System;
using System.Threading.Tasks;

namespace CommodityAddIn
{
    public class ExcelTaskObservable : IExcelObservable
    {
        Task<object> _task;

        public ExcelTaskObservable(Task<object> task)
        {
            _task = task;
        }

        public IDisposable Subscribe(IExcelObserver observer)
        {
            switch (_task.Status)
            {
                case TaskStatus.RanToCompletion:
                    observer.OnNext(_task.Result);
                    observer.OnCompleted();
                    break;
                case TaskStatus.Faulted:
                    // The task's exception is an AggregateException, so its InnerException is
                    // passed on and the observer sees the first original error rather than the
                    // wrapper.
                    observer.OnError(_task.Exception.InnerException);
                    break;
                case TaskStatus.Canceled:
                    observer.OnError(new TaskCanceledException(_task));
                    break;
                default:
                    // Not finished yet 
                    _task.ContinueWith(t =>
                    {
                        switch (t.Status)
                        {
                            case TaskStatus.RanToCompletion:
                                observer.OnNext(t.Result);
                                observer.OnCompleted();
                                break;
                            case TaskStatus.Faulted:
                                observer.OnError(t.Exception.InnerException);
                                break;
                            case TaskStatus.Canceled:
                                observer.OnError(new TaskCanceledException(t));
                                break;
                        }
                    });
                    break;
            }
            // The shared instance's Dispose does nothing, so disposing it neither detaches the
            // observer nor stops a pending continuation.
            return DefaultDisposable.Instance;
        }
    }

    class DefaultDisposable : IDisposable
    {
        public static DefaultDisposable Instance = new DefaultDisposable();

        public void Dispose()
        {
            return;
        }
    }
}
