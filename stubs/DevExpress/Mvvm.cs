// Stand-in for DevExpress.Mvvm (view-model base, commands, services): working, only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression) => RaisePropertyChanged(GetPropertyName(expression));

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames) RaisePropertyChanged(name);
        }

        protected static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            var body = expression.Body as MemberExpression ?? (expression.Body as UnaryExpression)?.Operand as MemberExpression;
            if (body == null) throw new ArgumentException("The expression must name a property.", nameof(expression));
            return body.Member.Name;
        }
    }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public interface IServiceContainer
    {
        void RegisterService(object service);
        void UnregisterService(object service);
        T GetService<T>() where T : class;
    }

    /// <summary>Services registered by the views (see Mvvm.UI.ServiceBase); the newest match wins.</summary>
    public class ServiceContainer : IServiceContainer
    {
        readonly List<object> services = new List<object>();

        public void RegisterService(object service)
        {
            if (service != null && !services.Contains(service)) services.Add(service);
        }

        public void UnregisterService(object service) => services.Remove(service);

        public T GetService<T>() where T : class => services.OfType<T>().LastOrDefault();
    }

    public abstract class ViewModelBase : BindableBase, ISupportServices
    {
        IServiceContainer serviceContainer;

        public IServiceContainer ServiceContainer => serviceContainer ?? (serviceContainer = new ServiceContainer());

        protected T GetService<T>() where T : class => ServiceContainer.GetService<T>();
    }

    public interface ICurrentWindowService
    {
        void Close();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> execute;
        readonly Func<T, bool> canExecute;
        EventHandler canExecuteChanged;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            canExecute = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged
        {
            add { canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(T parameter) => canExecute == null || canExecute(parameter);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter)) execute(parameter);
        }

        bool ICommand.CanExecute(object parameter) => CanExecute(Convert(parameter));

        void ICommand.Execute(object parameter) => Execute(Convert(parameter));

        public void RaiseCanExecuteChanged() => canExecuteChanged?.Invoke(this, EventArgs.Empty);

        static T Convert(object parameter)
        {
            if (parameter == null || parameter is T) return (T)parameter;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFrom(parameter);
        }
    }
}

namespace DevExpress.Mvvm.Native
{
    internal static class NamespaceAnchor { }
}
