/*
 * Builds, all inside the constructor, a confirmation screen for the survey step the manager
 * service reports as current, from that step's asset and question. Asset properties are picked and
 * laid out by the visibility claim strings they carry: a two-column grid of shown properties, an
 * optional title block, the question verbiage, then a large check image. Taps on the check image
 * or on link-style property frames all end in SurveyOnDoneClicked from the base page, each passing
 * a string answer. The page reads the service state once when it is built and never rebuilds its
 * layout afterwards.
 */
using MILEFEN.Survey.Common;
using Plugin.Media.Abstractions;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MILEFEN.Survey.Language;
using System;
using Xamarin.Essentials;
using MILEFEN.Survey.Services;
using MILEFEN.Survey.Common.Interfaces;
using FieldTech.Bll.Question;
using MILEFEN.Survey.Common.Models;
using FFImageLoading.Svg.Forms;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionConfirmationPage : SurveyContentPage
    {
        /// <summary>
        /// Holds the asset taken from the service when the page is built; the layout below is drawn
        /// from this copy.
        /// </summary>
        private Asset asset;

        /// <summary>
        /// The service must already have its current question, property and asset set before this
        /// runs, because they are read only here.
        /// </summary>
        public SurveyQuestionConfirmationPage(ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            InitializeComponent();
            surveyManagerService = sms;
            surveyResourceManager = srm;
            // The page selector is built from the same two services the page itself uses.
            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);

            // These three values stay as they were when the page was built, even if the service's
            // current items change later.
            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;
            asset = surveyManagerService.CurrentAsset;

            //Create navigation bar and grids
            StackLayout navBar = SurveyCreateNavBarGrid();
            // contentStack holds everything that scrolls, and pageStack stacks the nav bar above
            // the scroll view.
            StackLayout contentStack = new StackLayout { Orientation = StackOrientation.Vertical, 
                                                         VerticalOptions = LayoutOptions.StartAndExpand, 
                                                         HorizontalOptions = LayoutOptions.FillAndExpand
                                                       };
            StackLayout pageStack = new StackLayout { Orientation = StackOrientation.Vertical, 
                                                      VerticalOptions = LayoutOptions.StartAndExpand, 
                                                      HorizontalOptions = LayoutOptions.FillAndExpand 
                                                    };

            // The 3:5 star columns give the label column three eighths and the value column five
            // eighths of the width left after margins and column spacing.
            var multiPropertiesGrid = new Grid
            {
                RowSpacing = 1,  // Space between rows
                Margin = new Thickness(20, 15, 20, 0),
                VerticalOptions = LayoutOptions.Start,
            };

            //Add Column Definitions
            multiPropertiesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            // Column 0 holds the labels and column 1 the values; a property shown as a value only
            // spans both.
            multiPropertiesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            //Add Properties
            int index = 0;
            // The description row is added only for non-blank text, so whitespace-only text gives
            // no row and the first property then lands in row 0 rather than row 1.
            if (asset != null && !string.IsNullOrWhiteSpace(asset.Description))
            {
                // Auto height lets wrapped text grow the row instead of being cut off.
                multiPropertiesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Label in column 0
                multiPropertiesGrid.Children.Add(
                    new Label { Text = $"{surveyResourceManager.GetResource("equipmentType")}: ", Margin = new Thickness(0, 0, 0, 10), LineBreakMode = LineBreakMode.WordWrap },
                    0, index);

                // Label in column 1
                multiPropertiesGrid.Children.Add(
                    new Label { Text = asset.Description ?? "", Margin = new Thickness(0, 0, 0, 10), LineBreakMode = LineBreakMode.WordWrap },
                    1, index++);
            }

            // Add other asset properties
            foreach (Property prop in asset.Properties.Where(p => p.VisibilityClaims.Contains(VisibilityClaimTags.confirmationshow.ToString())))
            {
                // Marks whether the value label has already gone into a link frame, so that it is
                // not placed in the grid a second time.
                bool wasAddedToLayout = false;
                // Each property that passes the filter gets its own row, even when its value is
                // null and shows as empty text.
                multiPropertiesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Properties with the confirmationlabelshow claim show as a label and value pair.
                // All others show only their value, spread across both columns.
                if (prop.VisibilityClaims.Contains(VisibilityClaimTags.confirmationlabelshow.ToString()))
                {
                    // Label in column 0
                    multiPropertiesGrid.Children.Add(
                        new Label { Text = $"{prop.Label}: ", Margin = new Thickness(0, 0, 0, 10), LineBreakMode = LineBreakMode.WordWrap },
                        0, index);

                    // A null Value shows as empty text.
                    var propValue = new Label
                    {
                        Text = prop.Value ?? "",
                        Margin = new Thickness(0, 0, 0, 10),
                        LineBreakMode = LineBreakMode.WordWrap,
                    };

                    // A link-style property shows its value inside a blue-bordered tappable frame
                    // instead of as a plain label.
                    if (prop.VisibilityClaims.Contains(VisibilityClaimTags.confirmationhaslink.ToString()))
                    {
                        // The frame has a fixed 25 height and its own padding, so the label drops
                        // its bottom margin and centres vertically to fit inside it.
                        propValue.VerticalOptions = LayoutOptions.Center;
                        propValue.Margin = new Thickness(0);
                        Frame frame = new Frame
                        {
                            Content = propValue,
                            CornerRadius = 8,
                            BorderColor = Color.Blue,
                            BackgroundColor = Color.Transparent,
                            HeightRequest = 25,
                            Margin = new Thickness(0, 0, 0, 5),
                            Padding = new Thickness(10, 0),
                            HasShadow = false
                        };

                        // Each property gets its own recognizer, and the foreach variable is fresh
                        // on each pass, so every lambda keeps the property of its own row.
                        TapGestureRecognizer statusTapGestureRecognizer = new TapGestureRecognizer();
                        statusTapGestureRecognizer.Tapped += (s, e) =>
                        {
                            // The answer is the Value of the first choice whose Label equals this
                            // property's Name; for example, a property named "Status" with a
                            // choice labelled "Status" whose value is "open" sends "open", and
                            // with no match it sends "true".
                            SurveyOnDoneClicked(question.Choices.FirstOrDefault(c => c.Label == prop.Name)?.Value ?? "true");
                        };
                        frame.GestureRecognizers.Add(statusTapGestureRecognizer);

                        // The frame already owns propValue as its content, so the fallback add
                        // below must be skipped.
                        wasAddedToLayout = true;
                        multiPropertiesGrid.Children.Add(frame, 1, index);
                    }

                    // Reached for labelled properties that lack the link claim, which show their
                    // value as a plain label in column 1.
                    if (!wasAddedToLayout)
                    {
                        // Label in column 1
                        multiPropertiesGrid.Children.Add(
                            propValue,
                            1, index);
                    }
                }
                else
                {
                    // Value-only properties get no label text, just their value across the whole
                    // row.
                    var propValue = new Label
                    {
                        Text = prop.Value ?? "",
                        Margin = new Thickness(0, 0, 0, 10),
                        LineBreakMode = LineBreakMode.WordWrap,
                    };

                    // Label in column 0
                    multiPropertiesGrid.Children.Add(
                        propValue,
                        0, index);
                    // Spanning two columns lets the value use the full width instead of the narrow
                    // label column.
                    Grid.SetColumnSpan(propValue, 2);
                }
                // Advances once per property in every branch, so each property's row number
                // matches the row definition added for it.
                index++;
            }

            // The property grid and the separator after it are added even when no rows were made,
            // which leaves an empty grid followed by a line.
            contentStack.Children.Add(multiPropertiesGrid);

            var separatorOne = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#D8D8D8"),
                Margin = new Thickness(10, 0),
            };

            contentStack.Children.Add(separatorOne);

            // Only the first property with the confirmationspecialshow claim is used, and it need
            // not have the confirmationshow claim. With none, the title block and its separator are
            // left out.
            Property confirmationTitle = asset.Properties.Where(p => p.VisibilityClaims.Contains(VisibilityClaimTags.confirmationspecialshow.ToString()))
                .FirstOrDefault();
            // With no matching property, both the title grid and its separator are skipped.
            if (confirmationTitle != null)
            {
                //Create title from the confirmation title property
                Grid title = new Grid
                {
                    RowSpacing = 1,  // Space between rows
                    Margin = new Thickness(20, 5, 20, 0),
                    VerticalOptions = LayoutOptions.Start,
                };

                //Add Column Definitions
                title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                // The title block always has exactly one row, so both of its cells use row 0.
                title.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The confirmationspeciallabelshow claim decides whether the label is shown beside
                // the value, the same rule as for confirmationlabelshow properties.
                if (confirmationTitle.VisibilityClaims.Contains(VisibilityClaimTags.confirmationspeciallabelshow.ToString()))
                {
                    // Label in column 0
                    title.Children.Add(
                        new Label { Text = $"{confirmationTitle.Label}", Margin = new Thickness(0, 0, 0, 10), LineBreakMode = LineBreakMode.WordWrap },
                        0, 0);
                    // Label in column 1
                    title.Children.Add(
                        new Label { Text = $"{confirmationTitle.Value}", Margin = new Thickness(0, 0, 0, 10), LineBreakMode = LineBreakMode.WordWrap },
                        1, 0);
                }
                else
                {
                    // Without the label claim the title shows only its value, spanning both
                    // columns like a value-only property.
                    var titleValue = new Label
                    {
                        Text = $"{confirmationTitle.Value}",
                        Margin = new Thickness(0, 0, 0, 10),
                        LineBreakMode = LineBreakMode.WordWrap,
                    };

                    // Label in column 0
                    title.Children.Add(
                        titleValue,
                        0, 0);
                    // Without the span, the value would sit only in the 3/8 label column.
                    Grid.SetColumnSpan(titleValue, 2);
                }

                contentStack.Children.Add(title);

                var separatorTwo = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Color = Color.FromHex("#D8D8D8"),
                    Margin = new Thickness(10, 0),
                };

                contentStack.Children.Add(separatorTwo);
            }

            //Add Verbiage Value
            if (question?.Verbiage != null)
            {
                // Only a null verbiage skips this block; an empty string still adds a label and a
                // separator.
                Label QuestionVerbiage = new Label
                {
                    Text = question?.Verbiage,
                    Margin = new Thickness(20, 10),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                contentStack.Children.Add(QuestionVerbiage);

                var separatorThree = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Color = Color.FromHex("#D8D8D8"),
                    Margin = new Thickness(10, 0),
                };

                contentStack.Children.Add(separatorThree);
            }

            //Add Done Button
            var reviewDoneSVG = new SvgCachedImage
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
                ErrorPlaceholder = "other_check.png",
                Source = "check_circle_outline.svg",
            };

            // The check image sits in a transparent frame without a shadow, so the tap area is the
            // whole 120-high frame, not just the image.
            Frame reviewDoneImageFrame = new Frame
            {
                HeightRequest = 120,
                BackgroundColor = Color.Transparent,
                Content = reviewDoneSVG,
                HasShadow = false
            };
            // One tap is enough to answer.
            reviewDoneImageFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // This button always sends "true", unlike the link frames, which send the
                    // value of a matching choice.
                    SurveyOnDoneClicked("true");
                }),
            });

            ScrollView scrollView = new ScrollView
            {
                Content = contentStack
            };
            // Added after the ScrollView is created, but it still scrolls with the rest, because
            // `contentStack` is the ScrollView's content.
            contentStack.Children.Add(reviewDoneImageFrame);
            // The nav bar sits outside the scroll view, so it stays fixed while the content below
            // it scrolls.
            pageStack.Children.Add(navBar);
            pageStack.Children.Add(scrollView);

            // Setting Content last puts the finished layout on the page in one step.
            Content = pageStack;
        }
    }
}
