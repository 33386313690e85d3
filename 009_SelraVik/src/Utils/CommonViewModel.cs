using DevExpress.Mvvm;
namespace SelraVik.Utils
{
    public class CommonViewModel : ViewModelBase
    {
        private bool _isWindowEnabled = true;

        #region Properties

        /// <summary>
        /// Sets or Gets the value which enables or disables controls on window
        /// </summary>
        public bool IsWindowEnabled
        {
            get
            {
                return _isWindowEnabled;
            }
            set
            {
                if (_isWindowEnabled == value)
                {
                    return;
                }
                _isWindowEnabled = value;
                RaisePropertyChanged("IsWindowEnabled");
            }
        }

        #endregion
    }
}
