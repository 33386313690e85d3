/*
 * Exposes the features text and version string of a NewFeatureModel that it creates itself, for
 * data binding. Each setter writes through to the model and raises a change notification only when
 * the value really differs.
 */
using DevExpress.Mvvm;
using SelraVik.Models;
using System;

namespace SelraVik.ViewModels
{
    public class NewFeaturesViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once in the constructor, so the property getters never see a null model.
        /// </summary>
        private NewFeatureModel Model { get; set; }

        public NewFeaturesViewModel()
        {
            Model = new NewFeatureModel();
        }

        public string Features
        {
            get
            {
                return Model.Features;
            }
            set
            {
                if (Model.Features != value)
                {
                    Model.Features = value;
                    RaisePropertiesChanged("Features");
                }
            }
        }

        public string Version
        {
            get
            {
                return Model.Version;
            }
            set
            {
                if (Model.Version != value)
                {
                    Model.Version = value;
                    RaisePropertiesChanged("Version");
                }
            }
        }


    }
}
