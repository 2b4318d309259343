/*
 * Shows work offers as pins on a Google map, with filters for all, open ("Available") or accepted
 * ("Pending") offers and a free-text search. One constructor builds the multi-offer view, and its
 * list arrives through a "SendOfferList" message while the page is visible. The other constructor
 * shows a single offer with its store name, address and a directions command. Every change to the
 * list, the filter mode or the search text runs SearchOfferMap, which rebuilds the filtered list,
 * raises "OffersList" and redraws all pins. The page is its own binding context, so XAML binds
 * straight to these properties.
 */
using FieldTech.Models;
using FieldTech.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class OfferMapPage : ContentPage, INotifyPropertyChanged
    {
        // Collection used when binding the Offer list
        private List<OfferModel> _offersList;
        /// <summary>
        /// Subset of _offersList that passes the current filter and search; it is exposed through
        /// the OffersList getter and is the list that gets pins.
        /// </summary>
        private List<OfferModel> _filteredOffersList;
        private string _offerStoreName;
        private string _offerAddress;
        private OfferModel _offer;
        private string _searchText;
        /// <summary>
        /// Degrees added to both latitude and longitude to nudge a pin off a spot another pin
        /// already uses.
        /// </summary>
        private const double offset = .00006;
        // -2 All offers, -1 Available offers, 0 Pending offers
        private int _topNavButton;
        /// <summary>
        /// "lat,lng" strings of positions already pinned in the current AddPinsToMap pass.
        /// </summary>
        List<string> knownLocations;
        private Bll.GpsService _GpsService;
        public OfferMapPage()
        {
            this.InitializeComponent();

            this._offersList = new List<OfferModel>();
            this._topNavButton = -2;
            this.SingleMapBottomBar.IsVisible = false;

            // The page binds to itself, so XAML reads OffersList, the colour properties and the
            // commands from this instance.
            this.BindingContext = this;
            this.Title = "Map";
            this._GpsService = new Bll.GpsService();
            // The blue current-location dot is shown only when location permission has been
            // granted.
            map.MyLocationEnabled = _GpsService.HasLocationPermissions();
            var lastLocation = _GpsService.GetLastKnownLocation();
            // Starts the map on the last known device position at zoom 11, so it opens over the
            // technician's area before any offers arrive.
            map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(lastLocation.Latitude, lastLocation.Longitude), 11);

            map.PinClicked += async (sender, e) =>
            {
            // Looks the tapped pin up by its Tag, which holds the offer Id, in the full list
            // rather than the filtered one.
            var offer = this._offersList.Where(o => o.Id == (string)e.Pin.Tag).FirstOrDefault();
                if (offer == null)
                {
            // When no offer matches the tag, the code goes to LogoutPage instead of a detail page.
            await this.Navigation.PushAsync(new LogoutPage());
                }
            else
            {
            await this.Navigation.PushAsync(new OfferDetailPage(offer));
            }

    };
        }
        private void UpdateCamera()
        {
            // Without permission the user gets an alert and the camera stays where it was.
            if (!_GpsService.HasLocationPermissions())
            {
                DisplayAlert("Error", "Phone location is disabled, please enable to retrieve Offers.", "Close");
                return;
            }

            //Center map view on current Gps location
            var lastLocation = _GpsService.GetLastKnownLocation();
            map.MoveCamera(CameraUpdateFactory.NewPositionZoom(new Position(lastLocation.Latitude, lastLocation.Longitude), 11));
        }

        /// <summary>
        /// Single-offer mode: the filter buttons and search bar are hidden, the bottom bar shows
        /// this offer, and exactly one pin is placed.
        /// </summary>
        public OfferMapPage(OfferModel offer)
        {
            this.InitializeComponent();
            this.BindingContext = this;
            // Hide filtering buttons, only showing one offer
            this.FilterButtonAll.IsVisible = false;
            this.FilterButtonAvailable.IsVisible = false;
            this.FilterButtonPending.IsVisible = false;
            this.OfferSearchBar.IsVisible = false;
            this.Title = "Offer Location";
            this._GpsService = new Bll.GpsService();
            this.Offer = offer;
            this.OfferStoreName = this.Offer.StoreName;
            this.OfferAddress = this.Offer.Address;
            // The OfferStoreName and OfferAddress setters raise no notification, so the change is
            // raised here for the bottom bar's bindings.
            OnPropertyChanged("OfferStoreName");
            OnPropertyChanged("OfferAddress");
            this.SingleMapBottomBar.IsVisible = true;
            map.MyLocationEnabled = _GpsService.HasLocationPermissions();
            var lastLocation = _GpsService.GetLastKnownLocation();
            map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(lastLocation.Latitude, lastLocation.Longitude), 11);
            map.Pins.Add(new Pin
            {
                Label = this.Offer.StoreName,
                Position = new Xamarin.Forms.GoogleMaps.Position(this.Offer.Latitude, this.Offer.Longitude),
                IsDraggable = false,
                Tag = this.Offer.Id,
                Icon = BitmapDescriptorFactory.FromBundle(this.Offer.Status == "Open" ? "Google_Maps_pin_black_100x175.png" : "Google_Maps_pin_orange_100x175.png")
            });
        }
        /// <summary>
        /// Filter mode: -2 all, -1 open only, 0 accepted only. Any other value is handled like
        /// "all" by SearchOfferMap.
        /// </summary>
        public int MapViewTopNavButton
        {
            get { return this._topNavButton; }
            set
            {
                this._topNavButton = value;
                // Setting the mode refilters the list and repaints the button colours.
                TopNavButtonChanged();
            }
        }
        /// <summary>
        /// The getter returns the filtered list, but the setter replaces the full source list.
        /// Assigning a list therefore resets the filter and refilters it at once against the
        /// current mode and search text.
        /// </summary>
        public List<OfferModel> OffersList
        {
            get { return this._filteredOffersList; }
            set
            {
                this._offersList = value;
                this._filteredOffersList = new List<OfferModel>(this._offersList);
                SearchOfferMap();
            }
        }

        public string OfferStoreName
        {
            get { return this._offerStoreName; }
            set { this._offerStoreName = value; }
        }
        public string OfferAddress
        {
            get { return this._offerAddress; }
            set { this._offerAddress = value; }
        }
        public OfferModel Offer
        {
            get { return this._offer; }
            set { this._offer = value; }
        }
        public string SearchBarText
        {
            get { return this._searchText; }
            set
            {
                // Unlike the plain offer properties, this raises a notification so the search bar
                // stays in sync when the code resets the text.
                this._searchText = value;
                OnPropertyChanged("SearchBarText");
            }
        }
        public void OnSearchButtonPressed(object sender, EventArgs e)
        {
            SearchOfferMap();
        }
        public void OnTextChangedEvent(object sender, EventArgs e)
        {
            SearchOfferMap();
        }
        /// <summary>
        /// Rebuilds _filteredOffersList from _offersList. With empty search text only the mode
        /// decides. Otherwise an offer matches when any listed text field contains the search text
        /// in a case-insensitive way, and it must also pass the mode's status check. Example:
        /// search "main" in mode -1 keeps an "Open" offer whose Address is "12 Main St" and drops
        /// an "Accepted" one with the same address.
        /// </summary>
        private void SearchOfferMap()
        {
            if (this._filteredOffersList.IsNull())
            {
                this._filteredOffersList = new List<OfferModel>();
            }
            else
            {
                this._filteredOffersList.Clear();
            }

            if (this.SearchBarText == null)
            {
                // A null search text becomes empty, so the branches below only have to compare
                // against string.Empty.
                this.SearchBarText = string.Empty;
            }

            if (this.SearchBarText == string.Empty)
            {
                // Show Available offers
                if (MapViewTopNavButton == -1)
                {
                    this._filteredOffersList = new List<OfferModel>(_offersList.Where(o => o.Status == "Open"));
                }
                // Show Pending offers
                else if (MapViewTopNavButton == 0)
                {
                    this._filteredOffersList = new List<OfferModel>(_offersList.Where(o => o.Status == "Accepted"));
                }
                // Show all offers
                else
                {
                    // Copies the list, so later Clear calls on the filtered list never touch
                    // _offersList.
                    this._filteredOffersList = new List<OfferModel>(_offersList);
                }
            }
            else
            {
                // Show Available offers
                if (MapViewTopNavButton == -1)
                {
                    this._filteredOffersList = new List<OfferModel>(_offersList.Where(
                     o =>
                     (
                     o.Address.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.Description.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.StoreName.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.WorkOrderNumber.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.WorkOrderType.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.Branchdescription.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.Branchnumber.ToLower().Contains(this.SearchBarText.ToLower())
                     ) && o.Status == "Open"
                     )
                     );
                }
                // Show Pending offers
                else if (MapViewTopNavButton == 0)
                {
                    this._filteredOffersList = new List<OfferModel>(_offersList.Where(
                        o =>
                        (
                        o.Address.ToLower().Contains(this.SearchBarText.ToLower()) ||
                        o.Description.ToLower().Contains(this.SearchBarText.ToLower()) ||
                        o.StoreName.ToLower().Contains(this.SearchBarText.ToLower()) ||
                        o.WorkOrderNumber.ToLower().Contains(this.SearchBarText.ToLower()) ||
                        o.WorkOrderType.ToLower().Contains(this.SearchBarText.ToLower()) ||
                        o.Branchdescription.ToLower().Contains(this.SearchBarText.ToLower()) ||
                        o.Branchnumber.ToLower().Contains(this.SearchBarText.ToLower())
                        )
                         && o.Status == "Accepted"
                        )
                        );
                }
                // Show All other offers
                else
                {
                    // In "all" mode the Status text is searched as well, so typing "accepted"
                    // finds accepted offers here. The -1 and 0 branches don't search Status
                    // because their status is already fixed.
                    this._filteredOffersList = new List<OfferModel>(_offersList.Where(
                     o =>
                     o.Address.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.Description.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.Status.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.StoreName.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.WorkOrderNumber.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.WorkOrderType.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.Branchdescription.ToLower().Contains(this.SearchBarText.ToLower()) ||
                     o.Branchnumber.ToLower().Contains(this.SearchBarText.ToLower())
                    ));
                }
            }
            // Tells bindings that the filtered list changed before the pins are rebuilt from it.
            OnPropertyChanged("OffersList");

            AddPinsToMap();
        }
        /// <summary>
        /// Clears every pin and adds one per filtered offer. Offers at identical coordinates would
        /// hide each other, so duplicates are stepped diagonally until their position is free.
        /// Example: two offers at 45.0, -73.0 — the first takes that spot, the second moves to
        /// 45.00006, -72.99994. The step changes the OfferModel objects themselves, so shifted
        /// coordinates stay on them for later redraws and for the detail page.
        /// </summary>
        void AddPinsToMap()
        {
            // Creates a new list on every call, so collision checks never carry over between
            // redraws.
            knownLocations = new List<string>();

            if (this.map.Pins.Count > 0)
            {
                this.map.Pins.Clear();
            }

            if (knownLocations.Count > 0)
            {
                knownLocations.Clear();
            }
            if (this.OffersList.Count > 0 && !this.OffersList.IsNull())
            {
                foreach (OfferModel offer in OffersList)
                {
                    if (knownLocations.Contains(offer.Latitude.ToString() + "," + offer.Longitude.ToString()))
                    {
                        // The loop repeats the step until the key is unused, which handles three
                        // or more offers on the same spot.
                        while (knownLocations.Contains(offer.Latitude.ToString() + "," + offer.Longitude.ToString()))
                        {
                            offer.Latitude += offset;
                            offer.Longitude += offset;
                        }
                        knownLocations.Add(offer.Latitude.ToString() + "," + offer.Longitude.ToString());
                    }
                    else
                    {
                        knownLocations.Add(offer.Latitude.ToString() + "," + offer.Longitude.ToString());
                    }
                    map.Pins.Add(new Pin
                    {
                        Label = offer.StoreName,
                        Position = new Xamarin.Forms.GoogleMaps.Position(offer.Latitude, offer.Longitude),
                        IsDraggable = false,
                        Tag = offer.Id,
                        Icon = BitmapDescriptorFactory.FromBundle(offer.Status == "Open" ? "Google_Maps_pin_black_100x175.png" : "Google_Maps_pin_orange_100x175.png")
                    });
                }
            }
        }

        /// <summary>
        /// The active filter button's text is white (#FFFFFF) and the others are grey (#B5B5B5).
        /// The three getters read MapViewTopNavButton and are refreshed by TopNavButtonChanged.
        /// </summary>
        public Color MapViewAllColor
        {
            get { return MapViewTopNavButton == -2 ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5"); }
        }
        public Color MapViewAvailableColor
        {
            get { return MapViewTopNavButton == -1 ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5"); }
        }
        public Color MapViewPendingColor
        {
            get { return MapViewTopNavButton == 0 ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5"); }
        }
        /// <summary>
        /// Runs the filter first and then raises the three colour properties, so the list and the
        /// button highlight change together.
        /// </summary>
        private void TopNavButtonChanged()
        {
            SearchOfferMap();
            OnPropertyChanged("MapViewAllColor");
            OnPropertyChanged("MapViewAvailableColor");
            OnPropertyChanged("MapViewPendingColor");
        }

        public void OnFilterButtonAllClicked(object sender, EventArgs e)
        {
            // The MapViewTopNavButton setter has already run TopNavButtonChanged, so this call
            // refilters and redraws a second time.
            MapViewTopNavButton = -2;
            TopNavButtonChanged();
        }
        public void OnFilterButtonAvailableClicked(object sender, EventArgs e)
        {
            MapViewTopNavButton = -1;
            TopNavButtonChanged();
        }
        public void OnFilterButtonPendingClicked(object sender, EventArgs e)
        {
            MapViewTopNavButton = 0;
            TopNavButtonChanged();
        }
        protected override void OnAppearing()
        {
            // Receives the offer list that OffersPageViewModel sends while this page is visible.
            // Each message replaces OffersList, which refilters and redraws the pins.
            MessagingCenter.Subscribe(this, "SendOfferList", (OffersPageViewModel sender, List<OfferModel> offers) =>
            {
                this.OffersList = offers;
            });
            base.OnAppearing();
            // Runs after base.OnAppearing so the camera goes back to the current location each
            // time the page is shown.
            UpdateCamera();
        }

        protected override void OnDisappearing()
        {
            // Stops receiving offer lists while the page is hidden. Subscribing again in
            // OnAppearing doesn't pile up handlers across visits.
            MessagingCenter.Unsubscribe<OffersPageViewModel, List<OfferModel>>(this, "SendOfferList");
            base.OnDisappearing();
        }
        public ICommand DirectionImageClickedCommand
        {
            get
            {
                // Each get returns a new Command. It reads Offer, which only the single-offer
                // constructor sets, and opens the device's maps app at the offer's coordinates,
                // labelled with the store name.
                return new Command(async () =>
                {
                    var location = new Location(Offer.Latitude, Offer.Longitude);
                    var options = new MapLaunchOptions { Name = Offer.StoreName };
                    await Xamarin.Essentials.Map.OpenAsync(location, options);
                });
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged by name for the hand-written notifications above. The names must
        /// match the public property names exactly, or bindings won't refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
