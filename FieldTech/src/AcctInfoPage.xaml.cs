/*
 * Shows and saves the account's first name, last name and email on a Xamarin.Forms page. The
 * constructor builds the view model with two commands: one opens the password reset page, and the
 * other sends the edited names to the services hub. When the hub answers "Success", the save
 * command sends the same message that reloads the fields. OnAppearing subscribes to that message
 * and sends it at once, so each visit fetches fresh account JSON, and OnDisappearing removes the
 * subscription. Both handlers show a busy popup and clear the popup stack in their finally blocks.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcctInfoPage : ContentPage
    {
        public AcctInfoPage()
        {
            InitializeComponent();

            BindingContext = new AccountInfoViewModel()
            {
                ButtonForgotPasswordCommand = new Command(async (sender) =>
                {
                    await Navigation.PushAsync(new ResPassPage());
                }),

                SaveCommand = new Command(async (sender) =>
                {
                    try
                    {
                        await PopupNavigation.Instance.PushAsync(new PopupPage(), true);

                        AccountInfoViewModel accountInfoViewModel = BindingContext as AccountInfoViewModel;

                        Bll.CfServicesHub cfServicesHub = new Bll.CfServicesHub();

                        string result = await cfServicesHub.AccountInformation(accountInfoViewModel.FirstName, accountInfoViewModel.LastName);


                        // Only the exact string "Success" counts as success; any other reply is
                        // treated as an error message and shown after the popups are closed.
                        if (result == "Success")
                        {
                            // The busy popup stays open here; the reload handler pushes a second
                            // one, and its finally block pops them all.
                            MessagingCenter.Send<AcctInfoPage>(this, "RetrieveAccountInfo");
                        }
                        else
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                            await DisplayAlert("Account Information", result, "OK");
                        }
                    }
                    catch (Exception e)
                    {
                        await DisplayAlert("Account Information", e.Message, "OK");
                    }
                    finally
                    {
                        // The count check skips popping when the failure branch has already
                        // cleared the stack.
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAllAsync(true);
                    }
                })
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Because OnDisappearing removes this subscription, only one handler is active while
            // the page is shown, and coming back to the page subscribes again.
            MessagingCenter.Subscribe<AcctInfoPage>(this, "RetrieveAccountInfo", async (sender) => {
                try
                {
                    await PopupNavigation.Instance.PushAsync(new PopupPage(), true);

                    Bll.CfServicesHub cfServicesHub = new Bll.CfServicesHub();

                    var accountInformationJson = await cfServicesHub.AccountInformation();

                    // A reply that is not valid JSON throws JsonReaderException and sends the user
                    // to the logout page. A missing key makes the indexer return null, so the
                    // ToString call throws and the general handler shows the message.
                    var jObject = JObject.Parse(accountInformationJson);

                    AccountInfoViewModel accountInfoViewModel = BindingContext as AccountInfoViewModel;

                    accountInfoViewModel.FirstName = jObject["firstName"].ToString();
                    // Raised by hand after each assignment so that bound controls show the new
                    // value.
                    accountInfoViewModel.OnPropertyChanged("FirstName");
                    accountInfoViewModel.LastName = jObject["lastName"].ToString();
                    accountInfoViewModel.OnPropertyChanged("LastName");
                    accountInfoViewModel.EmailAddress = jObject["email"].ToString();
                    accountInfoViewModel.OnPropertyChanged("EmailAddress");
                }
                catch (JsonReaderException )
                {
                    await Navigation.PushAsync(new LogoutPage());
                }
                catch (Exception e)
                {
                    await DisplayAlert("Account Information", e.Message, "OK");
                }
                finally
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                        await PopupNavigation.Instance.PopAllAsync(true);
                }
            });
            // Sent right after subscribing so the fields load every time the page appears.
            MessagingCenter.Send<AcctInfoPage>(this, "RetrieveAccountInfo");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<AcctInfoPage>(this, "RetrieveAccountInfo");
        }
    }
}
