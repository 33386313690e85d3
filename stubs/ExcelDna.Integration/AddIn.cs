// Stand-in for Excel-DNA's add-in interfaces and async helpers (ExcelDna.Integration.dll): IExcelAddIn, IExcelObservable, ExcelAsyncUtil.
using System;

namespace ExcelDna.Integration
{
    /// <summary>An add-in class the host creates at load: AutoOpen after loading, AutoClose before unloading.</summary>
    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    public interface IExcelObserver
    {
        void OnCompleted();
        void OnError(Exception exception);
        void OnNext(object value);
    }

    public interface IExcelObservable
    {
        IDisposable Subscribe(IExcelObserver observer);
    }

    public delegate void ExcelAction();

    public delegate IExcelObservable ExcelObservableSource();
}
