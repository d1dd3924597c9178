/*
 * Check-state items for a two-level manufacturer and model picker. Setting a manufacturer's
 * tri-state IsChecked to true or false pushes that value down to every model, while
 * SetIsCheckedByModels pulls the state back up from the models. The m_settingModels flag makes the
 * pull return early while a push is under way. Both item types raise PropertyChanged and
 * IsCheckedChanged on every set, even when the value is unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AICameraClient.AICameraReport.Filter
{
    /// <summary>
    /// A Road-AI vehicle manufacturer in the keyword picker. Checking it checks all its models;
    /// IsChecked is null while only some models are checked.
    /// </summary>
    public class FFManufacturerItem : INotifyPropertyChanged
    {
        private bool? m_isChecked = false;
        private bool m_isVisible = true;
        private bool m_isViewOnlyManufacturer;
        /// <summary>
        /// True only while the IsChecked setter pushes its value to the models. If
        /// SetIsCheckedByModels is called in that window, it returns instead of recomputing from
        /// half-updated models and re-raising events once per model.
        /// </summary>
        private bool m_settingModels;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when this manufacturer's check state, or one of its models', changes.</summary>
        public event PropertyChangedEventHandler IsCheckedChanged;

        public string Name { get; set; }
        public List<FFModelItem> LstFFModel { get; set; } = new List<FFModelItem>();

        public bool? IsChecked
        {
            get => m_isChecked;
            set
            {
                m_isChecked = value;
                // Null, meaning some models are checked, is stored without touching the models,
                // since there is no single value to push.
                if (value != null)
                {
                    m_settingModels = true;
                    LstFFModel.ForEach(m => m.IsChecked = value.Value);
                    m_settingModels = false;
                }
                OnPropertyChanged();
                IsCheckedChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public bool IsVisible
        {
            get => m_isVisible;
            set
            {
                m_isVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsViewOnlyManufacturer
        {
            get => m_isViewOnlyManufacturer;
            set
            {
                m_isViewOnlyManufacturer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Follows the models: all checked gives true, none false, some null.
        /// </summary>
        public void SetIsCheckedByModels()
        {
            if (m_settingModels)
            {
                return;
            }

            // Models [true, false] give null, [true, true] give true and [false, false] give
            // false. An empty model list gives true, because TrueForAll holds when there are no
            // elements.
            m_isChecked = LstFFModel.TrueForAll(m => m.IsChecked) ? true : LstFFModel.Exists(m => m.IsChecked) ? (bool?)null : false;
            // The field is written directly rather than through IsChecked, so the computed value
            // is not pushed back onto the models.
            OnPropertyChanged(nameof(IsChecked));
            IsCheckedChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A model row in the picker. It links to its manufacturer only by the Manufacturer name, not
    /// by reference.
    /// </summary>
    public class FFModelItem : INotifyPropertyChanged
    {
        private bool m_isChecked;
        private bool m_isVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler IsCheckedChanged;

        public string Name { get; set; }

        /// <summary>The Name of the manufacturer the model belongs to.</summary>
        public string Manufacturer { get; set; }

        public bool IsChecked
        {
            get => m_isChecked;
            set
            {
                m_isChecked = value;
                OnPropertyChanged();
                // Raised on every set, also when the value does not change.
                IsCheckedChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public bool IsVisible
        {
            get => m_isVisible;
            set
            {
                m_isVisible = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
