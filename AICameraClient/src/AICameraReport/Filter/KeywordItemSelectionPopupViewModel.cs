/*
 * View model for a searchable, checkable list of manufacturer items, each holding model items.
 * SetListItem subscribes to every manufacturer's and model's IsCheckedChanged and publishes the
 * list as LstDisplayItem. ReleaseListItem removes those subscriptions, but only from the current
 * list, so it has to run before the next SetListItem replaces that list. Setting Keyword hides
 * names without the text, while a manufacturer stays visible if any of its models match. A
 * manufacturer check change rebuilds LstCheckedManufacturer and LstCheckedFFModel and raises
 * CheckedModelChanged; a model check change calls SetIsCheckedByModels on its manufacturer.
 */
using AICameraClient.Properties;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AText = AICameraClient.Localization.Language;

namespace AICameraClient.AICameraReport.Filter
{
    public class KeywordItemSelectionPopupViewModel : INotifyPropertyChanged
    {
        public KeywordItemSelectionPopupViewModel()
        {
            // This runs through the property, but the list is still empty, so only the
            // notification fires.
            Keyword = "";
            IsViewOnlyManufacturer = false;
            StrViewManufacturerOnly = AText.GetInstance().GetText("IDS_CMS_VIEW_MANUFACTURER");
        }

        string strViewManufacturerOnly;
        bool isViewOnlyManufacturer;

        /// <summary>
        /// Starts empty so Keyword and IsViewOnlyManufacturer can be set before SetListItem runs.
        /// </summary>
        ObservableCollection<FFManufacturerItem> lstDisplayItem
            = new ObservableCollection<FFManufacturerItem>();
        string keyword = string.Empty;

        public string Keyword
        {
            get => keyword;
            set
            {
                keyword = value;
                if (LstDisplayItem.Count > 0)
                    LstDisplayItem.ToList().ForEach(item =>
                    {
                        // Matching is a case-insensitive substring test done with ToLower. An
                        // empty keyword matches every name, so clearing the keyword shows all
                        // items and models.
                        if (item.Name.ToLower().Contains(keyword.ToLower()))
                        {
                            item.IsVisible = true;
                        }
                        else
                        {
                            item.IsVisible = false;
                        }
                        // Models are counted so a manufacturer hidden by its own name reappears
                        // when any model matches. Example: keyword "x1", manufacturer "abc" with
                        // model "X100": the manufacturer is hidden at first, then the model
                        // matches, the count becomes 1 and the manufacturer is shown again.
                        int cntVisibleModel = 0;
                        item.LstFFModel.ToList().ForEach(modelItem =>
                        {
                            if (modelItem.Name.ToLower().Contains(keyword.ToLower()))
                            {
                                modelItem.IsVisible = true;
                                cntVisibleModel++;
                            }
                            else
                            {
                                modelItem.IsVisible = false;
                            }
                        });
                        if (cntVisibleModel > 0)
                        {
                            item.IsVisible = true;
                        }
                    });
                OnPropertyChanged();
            }

        }
        /// <summary>
        /// Each get builds a new RelayCommand. Clearing goes through Keyword, so the filter runs
        /// again and everything becomes visible.
        /// </summary>
        public ICommand ClearKeywordCommand => new RelayCommand(ClearKeywordExecute);
        private void ClearKeywordExecute()
        {
            Keyword = "";
        }


        public string StrViewManufacturerOnly
        {
            get => strViewManufacturerOnly;
            set
            {
                strViewManufacturerOnly = value;
                OnPropertyChanged();
            }
        }
        public bool IsViewOnlyManufacturer
        {
            get => isViewOnlyManufacturer;
            set
            {
                isViewOnlyManufacturer = value;
                OnPropertyChanged();
                // The flag is copied to the items in the list at this moment; SetListItem copies
                // it to a later list.
                LstDisplayItem.ToList().ForEach(item =>
                {
                    item.IsViewOnlyManufacturer = value;
                });
            }
        }

        /// <summary>
        /// A null list is ignored, leaving the current list and its subscriptions as they were.
        /// Each manufacturer and each of its models is hooked up before the manufacturer is added.
        /// </summary>
        public void SetListItem(List<FFManufacturerItem> lstFFManufacturer)
        {
            if (lstFFManufacturer != null)
            {
                var displayItems = new ObservableCollection<FFManufacturerItem>();
                foreach (var item in lstFFManufacturer)
                {
                    item.IsCheckedChanged += Manufacturer_IsCheckedChanged;
                    foreach (var modelItem in item.LstFFModel)
                    {
                        modelItem.IsCheckedChanged += Model_IsCheckedChanged;
                    }
                    displayItems.Add(item);
                }
                // The collection is replaced, not filled in place, so PropertyChanged fires for
                // LstDisplayItem. The current Keyword is not applied to the new items until
                // Keyword is set again.
                LstDisplayItem = displayItems;
                IsViewOnlyManufacturer = isViewOnlyManufacturer;
            }
        }

        public ObservableCollection<FFManufacturerItem> LstDisplayItem
        {
            get => lstDisplayItem;
            set
            {
                lstDisplayItem = value;
                OnPropertyChanged();
            }
        }
        public ICommand ClearCommand => new RelayCommand(ClearExecute);
        /// <summary>
        /// This unchecks only what the checked lists held at their last rebuild. If an IsChecked
        /// change raises IsCheckedChanged, Manufacturer_IsCheckedChanged clears and refills these
        /// collections, so the loops walk ToList snapshots.
        /// </summary>
        public void ClearExecute()
        {
            LstCheckedManufacturer.ToList().ForEach(m => m.IsChecked = false);
            LstCheckedFFModel.ToList().ForEach(m => m.IsChecked = false);
        }
        /// <summary>
        /// Unchecks every manufacturer or model whose Name equals deletedItem exactly,
        /// case-sensitively unlike the keyword filter. Equal model names under different
        /// manufacturers are all unchecked. The checked lists are then rebuilt.
        /// </summary>
        public void ClearExecute(string deletedItem)
        {
            LstDisplayItem.ToList().ForEach(item =>
            {
                if (item.Name == deletedItem)
                {
                    item.IsChecked = false;
                }
                item.LstFFModel.ForEach(modelItem =>
                {
                    if (modelItem.Name == deletedItem)
                    {
                        modelItem.IsChecked = false;
                    }
                });
            });
            UpdateParent();
        }

        ObservableCollection<FFManufacturerItem> lstCheckedManufacturer
            = new ObservableCollection<FFManufacturerItem>();
        public ObservableCollection<FFManufacturerItem> LstCheckedManufacturer
        {
            get => lstCheckedManufacturer;
            set
            {
                lstCheckedManufacturer = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<FFModelItem> lstCheckedFFModel
            = new ObservableCollection<FFModelItem>();
        public ObservableCollection<FFModelItem> LstCheckedFFModel
        {
            get => lstCheckedFFModel;
            set
            {
                lstCheckedFFModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds both lists in place, so listeners see collection changes and no PropertyChanged
        /// fires for these properties. A manufacturer is added only when it has no models and is
        /// checked; models are added whenever they are checked. Example: A has no models and is
        /// checked, B has a checked model b1: the lists become [A] and [b1], and B itself is never
        /// listed.
        /// </summary>
        private void UpdateParent()
        {
            LstCheckedManufacturer.Clear();
            LstCheckedFFModel.Clear();
            LstDisplayItem.ToList().ForEach(item =>
            {
                if (item.LstFFModel.Count == 0)
                {
                    if (item.IsChecked == true)
                    {
                        LstCheckedManufacturer.Add(item);
                    }
                }
            });

            LstDisplayItem.ToList().ForEach(item =>
            {
                item.LstFFModel.ForEach(modelItem =>
                {
                    if (modelItem.IsChecked == true)
                    {
                        LstCheckedFFModel.Add(modelItem);
                    }
                });
            });

            OnCheckedModelChanged(nameof(LstCheckedFFModel));

        }
        /// <summary>
        /// Raised only by UpdateParent, after both lists are rebuilt, always with the name
        /// LstCheckedFFModel.
        /// </summary>
        public event PropertyChangedEventHandler CheckedModelChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnCheckedModelChanged([CallerMemberName] string propertyName = null)
        {
            CheckedModelChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Senders that are not FFModelItem are ignored. The model's Manufacturer must equal the
        /// Name of a displayed manufacturer, because the Find result is used directly.
        /// </summary>
        private void Model_IsCheckedChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FFModelItem senderModel)
            {
                LstDisplayItem.ToList().Find(m => m.Name == senderModel.Manufacturer)
                    .SetIsCheckedByModels();
            }
        }

        /// <summary>
        /// Any manufacturer check change, whatever the item or property name, triggers a full
        /// rebuild of both checked lists.
        /// </summary>
        private void Manufacturer_IsCheckedChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateParent();
        }

        /// <summary>
        /// This must run while LstDisplayItem still holds the items that SetListItem subscribed.
        /// </summary>
        public void ReleaseListItem()
        {
            foreach (var item in LstDisplayItem)
            {
                item.IsCheckedChanged -= Manufacturer_IsCheckedChanged;
                foreach (var modelItem in item.LstFFModel)
                {
                    modelItem.IsCheckedChanged -= Model_IsCheckedChanged;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
