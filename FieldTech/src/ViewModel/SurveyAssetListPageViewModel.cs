using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace FieldTech.ViewModel {
    public class SurveyAssetListPageViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private ISurveyManagerService surveyManagerService;
        private ISurveyResourceManager surveyResourceManager;
        public INavigation Navigation { get; set; }

        /// <summary>
        /// Hook types the page fills in to react to each tab button before the list is re-filtered.
        /// </summary>
        public delegate void OnButtonAllClickedDelegate(object sender);
        public delegate void OnButtonToDoClickedDelegate(object sender);
        public delegate void OnButtonCompletedClickedDelegate(object sender);
        public delegate void OnButtonRemovedClickedDelegate(object sender);


        private string _submitText;
        private bool _canSubmit;
        private string _searchText;
        /// <summary>
        /// Holds a ListViewTopNavNumber cast to int, so the list starts on the All tab.
        /// </summary>
        private int _listViewTopNavButton = (int)ListViewTopNavNumber.All;
        private string _assetCompletedCount = string.Empty;
        private AssetCellViewModel _SelectedItem;
        private bool _isRefreshing;

        /// <summary>
        /// Setting the text notifies the view but does not re-filter; filtering waits for
        /// SearchButtonCommand or a tab change.
        /// </summary>
        public string SearchBarText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchBarText");
            }
        }

        /// <summary>
        /// Setting the tab re-filters the list and refreshes the four button colors through
        /// TopNavButtonChange. No change event is raised for this property itself.
        /// </summary>
        public int ListViewTopNavButton
        {
            get => _listViewTopNavButton;
            set
            {
                _listViewTopNavButton = value;
                TopNavButtonChange();
            }
        }

        /// <summary>
        /// The setter does not notify; UpdateAssetCompletedCount writes the field and raises the
        /// change instead.
        /// </summary>
        public string AssetCompletedCount
        {
            get => _assetCompletedCount;
            set => _assetCompletedCount = value;
        }

        /// <summary>
        /// Each color is the highlight value when its tab is current and the dimmed value
        /// otherwise. Bindings only re-read these getters because TopNavButtonChange raises all
        /// four names.
        /// </summary>
        public Color ColorAllButton => (ListViewTopNavButton == (int)ListViewTopNavNumber.All) ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5");
        public Color ColorToDoButton => (ListViewTopNavButton == (int)ListViewTopNavNumber.ToDo) ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5");
        public Color ColorCompletedButton => (ListViewTopNavButton == (int)ListViewTopNavNumber.Completed) ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5");
        public Color ColorRemovedButton => (ListViewTopNavButton == (int)ListViewTopNavNumber.Removed) ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5");

        /// <summary>
        /// SetProperty receives this property's name as its caller here, so a real change to a
        /// non-null cell also sends AssetSelected before the change event. Assigning the same cell
        /// again does nothing.
        /// </summary>
        public AssetCellViewModel ListViewSelectedItem
        {
            get => _SelectedItem;
            set {
                if (SetProperty<AssetCellViewModel>(ref _SelectedItem, value))
                    OnPropertyChanged(nameof(ListViewSelectedItem));
            }
        }


        /// <summary>
        /// Every cell for the current assets, in sort order; SearchAssetList copies a subset of it
        /// into ListViewElements.
        /// </summary>
        private List<AssetCellViewModel> _listViewElements = new List<AssetCellViewModel>();
        public ObservableCollection<AssetCellViewModel> ListViewElements { get; private set; } = new ObservableCollection<AssetCellViewModel>();

        public string SubmitText
        {
            get => _submitText;
            private set
            {
                _submitText = value;
                OnPropertyChanged("SubmitText");
            }
        }

        public bool CanSubmit
        {
            get => _canSubmit;
            set
            {
                _canSubmit = value;
                OnPropertyChanged("CanSubmit");
            }
        }

        public ICommand SearchButtonCommand { get; private set; }
        public ICommand ButtonAllClickedCommand { get; private set; }
        public ICommand ButtonToDoClickedCommand { get; private set; }
        public ICommand ButtonCompletedClickedCommand { get; private set; }
        public ICommand ButtonRemovedClickedCommand { get; private set; }

        public SurveyAssetListPageViewModel.OnButtonAllClickedDelegate OnButtonAllClicked { get; set; } = delegate (object sender) { };
        public SurveyAssetListPageViewModel.OnButtonToDoClickedDelegate OnButtonToDoClicked { get; set; } = delegate (object sender) { };
        public SurveyAssetListPageViewModel.OnButtonCompletedClickedDelegate OnButtonCompletedClicked { get; set; } = delegate (object sender) { };
        public SurveyAssetListPageViewModel.OnButtonRemovedClickedDelegate OnButtonRemovedClicked { get; set; } = delegate (object sender) { };
       
        public SurveyAssetListPageViewModel(List<Asset> assets, ISurveyManagerService surveyManagerService, ISurveyResourceManager surveyResourceManager)
        {
            this.surveyManagerService = surveyManagerService.NullGuard();
            this.surveyResourceManager = surveyResourceManager.NullGuard();
            // Starts disabled; BuildAssetList then recomputes it through SubmittedStatus from the
            // given assets.
            CanSubmit = false;
            
            BuildAssetList(assets);

            ListViewSelectedItem = null;
            SearchBarText = string.Empty;

            // Each tab command runs the page hook first, so any tab value the hook sets is in
            // place before TopNavButtonChange filters and recolors. If the hook sets
            // ListViewTopNavButton, the filter runs twice.
            ButtonAllClickedCommand = new Command(sender =>
            {
                OnButtonAllClicked(sender);
                TopNavButtonChange();
            });
            ButtonToDoClickedCommand = new Command(sender =>
            {
                OnButtonToDoClicked(sender);
                TopNavButtonChange();
            });
            ButtonCompletedClickedCommand = new Command(sender =>
            {
                OnButtonCompletedClicked(sender);
                TopNavButtonChange();
            });
            ButtonRemovedClickedCommand = new Command(sender =>
            {
                OnButtonRemovedClicked(sender);
                TopNavButtonChange();
            });
            SearchButtonCommand = new Command(sender =>
            {
                SearchAssetList();
            });

            // Resetting the selection to null means a later tap on the same asset counts as a
            // change again and sends AssetSelected.
            MessagingCenter.Subscribe<SurveyQuestionDetailPage>(this, "ClearSelected", (sender) =>
            {
                ListViewSelectedItem = null;
            });            

            MessagingCenter.Subscribe<SurveyAssetListPage>(this, "ClearSelected2", (sender) =>
            {
                ListViewSelectedItem = null;
            });

            // AssetAdded carries the whole new asset list, which replaces all cells rather than
            // being appended.
            MessagingCenter.Subscribe<SurveyAssetListPage, List<Asset>>(this, "AssetAdded", (sender, assetList) =>
            {
                BuildAssetList(assetList);
            });
        }
       
        /// <summary>
        /// A null list yields no cells but still updates the count, the banner and the filter.
        /// </summary>
        public void BuildAssetList(List<Asset> assetList = null)
        {
            _listViewElements.Clear();
            ListViewElements.Clear();

            // The sort key comes from the first asset only and is applied to all assets. An asset
            // without a property of that name (matched case-insensitively) sorts as an empty
            // string and comes first: values B2, none, A1 end up as none, A1, B2.
            string sortProp = assetList?.FirstOrDefault()?.SortPropertyName;

            if (!sortProp.IsNull())
                assetList = assetList.OrderBy(a => a.Properties.FirstOrDefault(p => p.Name.Equals(sortProp, StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty).ToList();

            foreach (var asset in assetList ?? new List<Asset>())
                 _listViewElements.Add(new AssetCellViewModel(asset, surveyManagerService.GetAssetStatusIconName(asset.Id.ToString())));
            _listViewElements.ToList().ForEach(o => ListViewElements.Add(o));
            OnPropertyChanged("ListViewElements");
            // Raising the event on each cell makes rows that are already bound re-read their
            // values.
            ListViewElements.ToList().ForEach(o => o.RaisePropertyChangeEvent());

            // Called while ListViewElements still holds every cell, so the count covers all assets
            // rather than only the current tab.
            UpdateAssetCompletedCount();

            SubmitText = SubmittedStatus();

            // Last, narrows the visible list to the current tab and search text.
            SearchAssetList();
        }

        /// <summary>
        /// Works out the submit banner and sets CanSubmit as a side effect. Checks run in order.
        /// Any asset with a status other than open, or any asset inspected after SubmittedOn, means
        /// the survey requires submission. Otherwise a recorded submission shows "submitted on".
        /// Otherwise any inspected asset keeps the open text and allows submit. Otherwise the
        /// banner is empty.
        /// </summary>
        private string SubmittedStatus()
        {
            // Default banner: the open text wrapped in the prefix on both sides. It is kept only
            // when the third branch below is taken.
            string submitStatus = CommonStatic.SurveySubmissionPostPrefix + surveyResourceManager.GetResource("surveySubmissionOpen") + CommonStatic.SurveySubmissionPostPrefix;            
            bool surveyChanged = _listViewElements.Any(a => a.vmStatus != AssetStatus.open.ToString());

            // The inspected-date comparison counts only when a submission time is recorded, judged
            // by its formatted text being non-blank.
            bool assetUpdatedSinceSubmission = !string.IsNullOrWhiteSpace(surveyManagerService.SubmittedOnFormatted) && _listViewElements.Any( a => a.InspectedDate > surveyManagerService.SubmittedOn);

            if (surveyChanged || assetUpdatedSinceSubmission)
            {
                submitStatus = CommonStatic.SurveySubmissionPostPrefix + surveyResourceManager.GetResource("surveyRequiresSubmission") + CommonStatic.SurveySubmissionPostPrefix;
                CanSubmit = true;
            }
            else if (!string.IsNullOrWhiteSpace(surveyManagerService.SubmittedOnFormatted))
            {
                submitStatus = surveyResourceManager.GetResource("surveySubmittedOn") + " " + surveyManagerService.SubmittedOnFormatted;
                CanSubmit = false;

            }
            else if (_listViewElements.Any(a => a.InspectedDate > DateTime.MinValue))
            {
                CanSubmit = true;
            }
            else
            {
                submitStatus = string.Empty;
                CanSubmit = false;
            }            
            
            return submitStatus;
        }

        /// <summary>
        /// Recomputes the banner and CanSubmit from the cells already built, without rebuilding or
        /// re-filtering.
        /// </summary>
        public void UpdateSubmitStatus()
        {
            SubmitText = SubmittedStatus();
        }

        /// <summary>
        /// Counts the cells whose status is not open, for example "3/10 completed".
        /// </summary>
        public void UpdateAssetCompletedCount()
        {
            var completedCount = ListViewElements.Where(a => a.vmStatus != AssetStatus.open.ToString()).Count();

            _assetCompletedCount = String.Format("{0}/{1} completed", completedCount, ListViewElements.Count);
            OnPropertyChanged("AssetCompletedCount");
        }

        public void TopNavButtonChange()
        {
            SearchAssetList();

            OnPropertyChanged("ColorAllButton");
            OnPropertyChanged("ColorToDoButton");
            OnPropertyChanged("ColorCompletedButton");
            OnPropertyChanged("ColorRemovedButton");
        }
        public void SearchAssetList()
        {
            // The selection is cleared along with the list; setting it to null sends no
            // AssetSelected.
            ListViewElements.Clear();

            ListViewSelectedItem = null;
            // A null search text is turned into empty, so the branches below need only compare
            // with string.Empty.
            if (SearchBarText == null)
                SearchBarText = string.Empty;

            string status = null;
            // Maps the tab to a status name, with All as a sentinel. An unknown tab value leaves
            // status null, so only cells whose vmStatus is null would match below.
            switch (ListViewTopNavButton)
            {
                case (int)ListViewTopNavNumber.All:
                    status = "All";
                    break;
                case (int)ListViewTopNavNumber.ToDo:
                    status = AssetStatus.open.ToString();
                    break;
                // The Completed tab matches complete, and the branches below also accept
                // inprogresswithupdates.
                case (int)ListViewTopNavNumber.Completed:
                    status = AssetStatus.complete.ToString();
                    break;
                case (int)ListViewTopNavNumber.Removed:
                    status = AssetStatus.removed.ToString();
                    break;
            }

            //if SearchBarText is Empty proceed
            if (SearchBarText == string.Empty)
            {                
                if (status == "All")
                {
                    _listViewElements.ToList().ForEach(o => ListViewElements.Add(o));
                }
                else if (status == AssetStatus.complete.ToString())
                {
                    //include in-progress & updates in both
                    _listViewElements.Where(o => (o.vmStatus == status || o.vmStatus == AssetStatus.inprogresswithupdates.ToString())).ToList().ForEach(x => ListViewElements.Add(x));
                }
                else
                {
                    _listViewElements.Where(o => o.vmStatus == status).ToList().ForEach(o => ListViewElements.Add(o));
                }
            }
            else
            {                
                if (status == "All")
                {
                    // Text matching is left to each cell's Contains, which is given the lowercased
                    // search text.
                    _listViewElements.Where(o => o.Contains(SearchBarText.ToLowerInvariant())).ToList().ForEach(x => ListViewElements.Add(x));
                }
                else if (status == AssetStatus.complete.ToString())
                {
                    //include in-progress & updates in both
                    _listViewElements.Where(o => o.Contains(SearchBarText.ToLowerInvariant()) && (o.vmStatus == status || o.vmStatus == AssetStatus.inprogresswithupdates.ToString())).ToList().ForEach(x => ListViewElements.Add(x));
                }
                else
                {
                    // Any other tab needs an exact status match as well as the text match.
                    _listViewElements.Where(o => o.Contains(SearchBarText.ToLowerInvariant()) && (o.vmStatus == status)).ToList().ForEach(x => ListViewElements.Add(x));
                }
            }

            OnPropertyChanged("ListViewElements");
            // The collection was cleared and refilled, so each cell is told to re-raise its
            // properties for the rebuilt rows.
            ListViewElements.ToList().ForEach(o => o.RaisePropertyChangeEvent());
        }           

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// A new Command is built on each read. MessagingCenter.Send runs subscribers
        /// synchronously, so IsRefreshing is reset once the RefreshAssetList handlers have
        /// returned.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsRefreshing = true;
                    
                    MessagingCenter.Send(this, "RefreshAssetList");

                    IsRefreshing = false;
                });
            }
        }

        #region Update
        /// <summary>
        /// Unlike the auth view models' helper, a real change to ListViewSelectedItem also calls
        /// ListViewItemSelected. Other callers get only the assignment and the true result.
        /// </summary>
        private bool SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (object.Equals(storage, value))
                return false;
            storage = value;
            if (propertyName != null && propertyName.Equals(nameof(ListViewSelectedItem))) ListViewItemSelected();
            return true;
        }
        public void ListViewItemSelected()
        {
            // Null means the selection was cleared, which opens nothing.
            if (ListViewSelectedItem == null) return;

            MessagingCenter.Send(this, "AssetSelected", ListViewSelectedItem.vmAsset);
        }
        #endregion

        #region INotify implementation
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
