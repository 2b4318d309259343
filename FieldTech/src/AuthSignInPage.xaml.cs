/*
 * Signs a user in from a page whose view model supplies the email, password and two commands. The
 * sign-in command checks that both fields are filled and that the email parses as an address, then
 * shows a busy popup while the service hub logs in. On success it records the email, reloads the
 * user's claims, starts the local database and the work order queue, and replaces the app's main
 * page. Every failure path closes the popup and shows an alert.
 */
using MILEFEN.Survey.Services;
using FieldTech.Bll;
using FieldTech.ViewModel;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthSignInPage : ContentPage
    {
        /// <summary>
        /// The page builds its own view model, so the commands can be written as lambdas that use
        /// this page's Navigation and DisplayAlert.
        /// </summary>
        public AuthSignInPage()
        {
            InitializeComponent();

            // Setting the binding before BindingContext is assigned is fine, because Xamarin.Forms
            // resolves the path once the context is set below.
            SignInButton.SetBinding(Button.CommandProperty, "ButtonSignInCommand");            

            // The forgot-password command pushes a reset page onto the navigation stack, so the
            // user can come back here with the back button.
            this.BindingContext = new AuthSignInViewModel()
            {
                ButtonForgotPasswordCommand = new Command(async (object sender) =>
                {
                    /*** Push Request Password Page ***/
                    await Navigation.PushAsync(new ResPassPage());
                }),

                ButtonSignInCommand = new Command(async (object sender) =>
                {
                    // Errors meant for the user are thrown as CfServicesException and shown with
                    // their own text. Any other exception shows the generic "Unable to login" text
                    // instead. Both catch blocks close the popup first.
                    try
                    {                      
                        /*** GET EMAIL ADDRESS AND PASSWORD ***/
                        string email = (this.BindingContext as AuthSignInViewModel).EmailAddress;
                        // Both values come from the view model the page built above, which the
                        // bound fields fill as the user types.
                        string password = (this.BindingContext as AuthSignInViewModel).Password;

                        //--- AUTHENTICATION ERROR HANDLING ---//                        
                        if (string.IsNullOrWhiteSpace(email))
                            throw new CfServicesException("This email address and/or password is not valid.  Please try again.");

                        // An empty or whitespace-only password gets the same message as a bad
                        // email, so the alert never says which field failed.
                        if (string.IsNullOrWhiteSpace(password))
                            throw new CfServicesException("This email address and/or password is not valid.  Please try again.");

                        //--- EMAIL VALIDATOR ---//
                        try
                        {
                            // The MailAddress constructor throws on malformed input such as
                            // "user@", and the catch below turns that into the user-facing
                            // message.
                            MailAddress mailAddress = new MailAddress(email);
                            if (mailAddress == null)
                                throw new CfServicesException("Valid email address must be entered");
                        }
                        catch
                        {
                            // The bare catch turns every parse error into a CfServicesException,
                            // so the user sees this text rather than "Unable to login".
                            throw new CfServicesException("Valid email address must be entered");
                        }

                        /*** Open Busy Indicator ***/                        
                        await PopupNavigation.Instance.PushAsync(new PopupPage(null), true);

                        /*** Create a reference to CfServicesHub class ***/
                        CfServicesHub services = new CfServicesHub();

                        /*** Login to server with provided credentials ***/
                        bool successfulLogin = await services.Login(email, password);

                        /*** If authenticated proceed to main app page, else show error. ***/                        
                        if (successfulLogin)
                        {
                            //--- GET LOGGED IN USER EMAIL NAME ---//
                            Globals.AccountBucket.Remove("emailAddress");
                            // Removing before adding keeps a repeat sign-in from colliding with
                            // the email stored last time. Claims are then cleared and reloaded
                            // before the database and queue start.
                            Globals.AccountBucket.Add("emailAddress", email);

                            //--- RESET USER CLAIMS
                            Globals.UserClaims.Clear();

                            /*** Load User Claims ***/
                            CfServicesHub.LoadUserClaims();

                            /*** INITIALIZE LOCAL DB ***/
                            Dal.Orm.Initialize();
                            
                            //--- INITIALIZE INCOMING WORK ORDER PROCESSOR ---
                            WorkOrderQueue.Start();                                                        

                            //--- Close Busy Indicator ---//
                            if (PopupNavigation.Instance.PopupStack.Count > 0)
                                await PopupNavigation.Instance.PopAllAsync(true);

                            /*** Start main app ***/
                            Application.Current.MainPage = new MainMasterDetailPage();
                        }
                        else
                        {
                            //--- Close Busy Indicator ---//
                            if (PopupNavigation.Instance.PopupStack.Count > 0)
                                await PopupNavigation.Instance.PopAllAsync(true);

                            // A CfServicesException, so the user sees this text.
                            throw new CfServicesException("This email address and/or password is not valid.  Please try again.");
                        }
                    }
                    catch (CfServicesException e)
                    {
                        //--- Close Busy Indicator ---//
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAllAsync(true);

                        /*** ERROR ALERT ***/
                        await DisplayAlert("Authentication", e.Message, "OK");
                    }
                    catch (Exception)
                    {
                        //--- Close Busy Indicator ---//
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAllAsync(true);

                        /*** ERROR ALERT ***/
                        await DisplayAlert("Authentication", "Unable to login", "OK");
                    }
                })
            };
        }
    }
}
