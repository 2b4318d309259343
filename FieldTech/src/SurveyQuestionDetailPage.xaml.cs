/*
 * Builds a details screen for the survey's current question entirely in code. The constructor
 * reads the current question, property, asset and choices from the survey manager service once. It
 * lists the asset's visible properties in a two-column header grid, adds an edit button when there
 * are at least three choices, and places one tappable icon per choice in a two-column grid below a
 * divider. Tapping an icon hands that choice's value to SurveyOnDoneClicked. When the page
 * disappears it broadcasts "ClearSelected" through MessagingCenter.
 */
using System;
using MILEFEN.Survey.Services;
using MILEFEN.Survey.Common;
using FieldTech.Bll.Question;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using System.Linq;

namespace FieldTech
{
    public partial class SurveyQuestionDetailPage : SurveyContentPage
    {
        /// <summary>
        /// Asset captured from the service at construction; only its properties feed the header
        /// rows.
        /// </summary>
        private MILEFEN.Survey.Common.Models.Asset asset;

        /// <summary>
        /// The service's current question, property, asset and choices must already be set before
        /// this runs, because they are read only here and the layout is not rebuilt if they change
        /// later.
        /// </summary>
        public SurveyQuestionDetailPage(ISurveyManagerService sms, MILEFEN.Survey.Common.Interfaces.ISurveyResourceManager srm)
        {
            InitializeComponent();

            surveyManagerService = sms;
            surveyResourceManager = srm;
            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);

            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;
            var choices = surveyManagerService.GetQuestionChoices();
            asset = surveyManagerService.CurrentAsset;

            Title = surveyResourceManager.GetResource("details");

            // The nav bar is added beside the scroll view rather than inside it, so it stays in
            // place while the form scrolls.
            StackLayout navBar = SurveyCreateNavBarGrid();

            var createForm = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var createFormSubGrid = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Header info grid
            Grid headerInfoGrid = new Grid
            {
                Margin = new Thickness(20, 20, 20, 0),
                RowSpacing = 1,
            };

            headerInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Next free header row; each shown property takes exactly one row, so after the loop
            // it equals the number of shown properties.
            int row = 0;
            // Only asset properties tagged detailshow are shown; labelshow adds a label column.
            // assetProperty is the asset property, distinct from the property field set above.
            foreach (var assetProperty in asset.Properties.Where(p => p.VisibilityClaims.Contains(VisibilityClaimTags.detailshow.ToString())))
            {
                headerInfoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                if (assetProperty.VisibilityClaims.Contains(VisibilityClaimTags.labelshow.ToString())) // Label + Value type of property
                {
                    headerInfoGrid.Children.Add(new Label
                    {
                        Text = assetProperty.Label + ": ",
                        Margin = new Thickness(0, 0, 0, 10),
                    }, 0, row);

                    // A null value is shown as an empty label instead of leaving the cell blank.
                    headerInfoGrid.Children.Add(new Label
                    {
                        Text = assetProperty.Value ?? "",
                        Margin = new Thickness(0, 0, 0, 10),
                    }, 1, row);
                }
                else // Value only property
                {
                    // Value-only properties use column 0, leaving column 1 of that row open.
                    headerInfoGrid.Children.Add(new Label
                    {
                        Text = assetProperty.Value ?? "",
                        Margin = new Thickness(0, 0, 0, 10),
                    }, 0, row);
                }

                row++;
            }

            // edit button
            if (choices.Count() >= 3)
            {
                // edit button
                var imgSrcEdit = new SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    CacheDuration = TimeSpan.FromDays(30),
                    DownsampleToViewSize = true,
                    RetryCount = 0,
                    RetryDelay = 250,
                    BitmapOptimizations = false,
                    LoadingPlaceholder = "",
                    Source = "edit.svg",
                    Margin = new Thickness(0),
                };

                // The SVG is wrapped in a Frame so a tap gesture can be attached to it.
                var btnEdit = new Frame();
                btnEdit.HeightRequest = 40;
                btnEdit.BackgroundColor = Color.Transparent;
                btnEdit.Margin = new Thickness(0, 0, 0, 0);
                btnEdit.Padding = new Thickness(0, 0, 0, 0);
                btnEdit.Content = imgSrcEdit;
                btnEdit.HasShadow = false;
                // The edit button submits the value of the third choice, so that choice's action
                // is reached from here as well as from its tile below.
                btnEdit.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = new Command(() => { SurveyOnDoneClicked(choices.ElementAt(2).Value); }) });

                // The button spans rows 0 and 1, so a second auto row is added when only one
                // property row exists. For example, with one shown property the grid gets row 1
                // and the span covers two defined rows.
                if (headerInfoGrid.RowDefinitions.Count < 2)
                {
                    // set row heights like this because it's a column spanned item
                    headerInfoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                // Column 1 of rows 0–1 is also where label-plus-value properties put their values,
                // so the button shares those cells with them.
                headerInfoGrid.Children.Add(btnEdit, 1, 0);
                Grid.SetRowSpan(btnEdit, 2);//have it span both rows
            }


            // choices grid
            Grid choicesGrid = new Grid
            {
                Margin = new Thickness(20, 10),
                RowSpacing = 1,
            };

            choicesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            choicesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            
            // CHOICES
            int rowIdx = 0, colIdx = 0;
            if (choices != null)
            {
                // The first choice row is created up front; later rows are added only when the
                // column index wraps.
                choicesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                foreach (var c in choices)
                {
                    var imgActionSrc = new SvgCachedImage
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 120,
                        WidthRequest = 120,
                        CacheDuration = TimeSpan.FromDays(30),
                        DownsampleToViewSize = true,
                        RetryCount = 0,
                        RetryDelay = 250,
                        BitmapOptimizations = false,
                        LoadingPlaceholder = "",
                    };

                    // IndexOf picks the icon by position: the first choice gets the check icon and
                    // the second gets the wrench. Any further choice, including the one the edit
                    // button uses, gets a tile with no image. If the list holds equal entries,
                    // IndexOf returns the first match.
                    if (choices.IndexOf(c) == 0)
                    {
                        imgActionSrc.Source = "check_circle_outline.svg";
                    }
                    else if (choices.IndexOf(c) == 1)
                    {
                        imgActionSrc.Source = "wrench_outline.svg";
                    }

                    var btnAction = new Frame();
                    btnAction.HeightRequest = 120;
                    btnAction.BackgroundColor = Color.Transparent;
                    btnAction.Content = imgActionSrc;
                    btnAction.HasShadow = false;
                    // Each iteration's c is a fresh variable, so every tile submits its own
                    // choice's value rather than the last one's.
                    btnAction.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = new Command(() => { SurveyOnDoneClicked(c.Value); }) });

                    choicesGrid.Children.Add(btnAction, colIdx, rowIdx);

                    // After filling the last column the index wraps and a new row is added. With
                    // three choices, tiles go to (0,0), (1,0) and (0,1). With two choices, a
                    // trailing row 1 is added and stays empty.
                    if (colIdx == choicesGrid.ColumnDefinitions.Count - 1)
                    {
                        colIdx = 0;
                        choicesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        ++rowIdx;
                    }
                    else
                        ++colIdx;
                }
            }

            // divider
            var divider = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#D8D8D8"),
                Margin = new Thickness(10, 0),
            };

            // The order sets the vertical stacking: header info, then divider, then choice tiles.
            createFormSubGrid.Children.Add(headerInfoGrid);
            createFormSubGrid.Children.Add(divider);
            createFormSubGrid.Children.Add(choicesGrid);

            var createFormScroll = new ScrollView
            {
                Content = createFormSubGrid
            };

            createForm.Children.Add(navBar);
            createForm.Children.Add(createFormScroll);
            // The whole page is replaced by this code-built layout, so anything set up in XAML by
            // InitializeComponent no longer shows as page content.
            Content = createForm;
        }

        /// <summary>
        /// Adds nothing beyond the base behaviour; all content is built in the constructor.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The page itself is the sender, so only subscribers registered for "ClearSelected"
            // from this page type receive the message.
            MessagingCenter.Send(this, "ClearSelected");
        }
    }
}
