/*
 * Builds a single-choice question page in code. Each choice returned by the survey manager service
 * becomes a button in a two-column grid below the question text. Tapping a button submits that
 * choice's Value through SurveyOnDoneClicked, so the page has no separate done button. The grid
 * sits in a scroll view beneath the nav bar.
 */
using System;
using System.Collections.Generic;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services;
using FieldTech.Bll.Question;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionSingleSelectPage : SurveyContentPage
    {
        public SurveyQuestionSingleSelectPage(ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            InitializeComponent();

            surveyManagerService = sms;
            surveyResourceManager = srm;

            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);
            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;

            // May be null. In that case only the label row is built and the page shows no answer
            // buttons.
            List<Choice> choices = surveyManagerService.GetQuestionChoices();

            StackLayout navBar = SurveyCreateNavBarGrid();

            StackLayout mainStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand};

            Grid grid = new Grid {Margin = new Thickness(20, 20), RowSpacing = 1 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            int rowIdx = 0;

            // Row 0 holds the question label across both columns, and the choice buttons start at
            // row 1.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Label label = new Label { Margin = new Thickness(0, 0, 0, 10) };
            grid.Children.Add(label,0,rowIdx);
            Grid.SetColumnSpan(label,2);
            rowIdx++;

            if (choices != null)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                int colIdx = 0;
                // Buttons fill left to right, two per row. With three choices, the first goes to
                // column 0 of row 1 and the second to column 1 of row 1, which resets the column
                // and adds row 2. The third then goes to column 0 of row 2.
                foreach (Choice c in choices)
                {
                    Button choiceButton = new Button
                    {
                        Text = c.Label,
                        HeightRequest = 120,
                        BackgroundColor = Color.FromHex("#1A3280"),
                        TextColor = Color.White,
                        Margin = new Thickness(0, 0, 0, 5),
                        Command = new Command(() =>
                        {
                            // The foreach variable is fresh on each pass, so each button submits
                            // its own choice's Value, not the last choice's.
                            SurveyOnDoneClicked(c.Value);
                        })
                    };

                    grid.Children.Add(choiceButton, colIdx, rowIdx);

                    // Wrapping when the last defined column is reached ties the row break to the
                    // column count set above.
                    if (colIdx == grid.ColumnDefinitions.Count - 1)
                    {
                        colIdx = 0;
                        // Adds the next row as soon as one fills, before knowing whether another
                        // choice follows.
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        rowIdx++;
                    }
                    else
                    {
                        colIdx++;
                    }
                }
            }

            if (!String.IsNullOrEmpty(question.Verbiage))
            {
                label.Text = question.Verbiage;
            }
            else
            {
                // With no verbiage, hiding the label collapses row 0.
                label.IsVisible = false;
            }

            // Scrolling lets a long list of choices extend past the screen height.
            ScrollView scroll = new ScrollView
            {
                Content = grid
            };

            mainStack.Children.Add(navBar);
            mainStack.Children.Add(scroll);
            Content = mainStack;
        }
    }
}
