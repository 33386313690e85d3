using System;
using System.Collections.Generic;
using MIMICWPFLib.ViewModel;
using SelraVik.Models;
using Utilities;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Backs the symbol key filters of the time-series window: whether they are enabled, and the
    /// request to clear them.
    /// </summary>
    public class SymbolKeysControlViewModel : ViewModelBase
    {
        public SymbolKeysControlModel Model { get; set; }

        /// <summary>
        /// Raised to have the control remove all its symbol key filters.
        /// </summary>
        public event EventHandler ResetSymbolKeys;

        public SymbolKeysControlViewModel()
        {
            Model = new SymbolKeysControlModel
            {
                SymbolKeyControlModels = new List<SymbolKeyControlModel>(),
                SymbolKeysControlEnabled = false
            };
            EventUtils.OnApplicationShutdown += Shutdown;
        }

        private void Shutdown(object sender, EventArgs eventArgs)
        {
            ResetSymbolKeys = null;
        }

        public bool SymbolKeysControlEnabled
        {
            get { return Model.SymbolKeysControlEnabled; }
            set
            {
                Model.SymbolKeysControlEnabled = value;
                OnPropertyChanged("SymbolKeysControlEnabled");
            }
        }

        public void InvokeResetSymbolKeys()
        {
            Model.SymbolKeyControlModels.Clear();
            EventUtils.RaiseEvent(ResetSymbolKeys, typeof(SymbolKeysControlViewModel));
        }
    }
}
