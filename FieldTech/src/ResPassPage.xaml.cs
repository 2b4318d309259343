/*
 * Checks the typed email locally, shows a busy popup while CfServicesHub.ResetPassword runs, and
 * opens ResPassFinishPage on success. The command is bound through an anonymous object instead of
 * a view model. A validation failure shows its own message, while every other failure, including a
 * false result, shows one general alert.
 */
using FieldTech.Bll;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Mail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResPassPage : ContentPage
    {
        /// <summary>
        /// Sends the typed address to the server's forgot-password request and, when the server
        /// accepts it, shows the finish page.
        /// </summary>
        public ResPassPage()
        {
            InitializeComponent();

            ResetPasswordButton.SetBinding(Button.CommandProperty, "ButtonResetPasswordCommand");
            BindingContext = new
            {
                ButtonResetPasswordCommand = new Command(async (sender) =>
                {
                    try
                    {
                        string email = EmailEntry.Text;
                        try
                        {
                            // Throws on a blank or malformed address.
                            new MailAddress(email);
                        }
                        catch
                        {
                            // Rethrown as CfServicesException so that the outer handler shows this
                            // text instead of the general one.
                            throw new CfServicesException("Valid email address must be entered");
                        }

                        await PopupNavigation.Instance.PushAsync(new PopupPage(null), true);

                        bool reset = await new CfServicesHub().ResetPassword(email);

                        // The popup is closed before the result is checked, so the success and
                        // false paths both leave none open.
                        await PopupNavigation.Instance.PopAllAsync(true);

                        // A false result becomes an exception so that it reuses the general
                        // failure path below.
                        if (!reset)
                            throw new Exception();

                        await Navigation.PushAsync(new ResPassFinishPage());
                    }
                    catch (CfServicesException e)
                    {
                        await DisplayAlert("Reset Password", e.Message, "OK");
                    }
                    catch (Exception)
                    {
                        // An exception from ResetPassword skips the pop above, so the popup may
                        // still be open here. Validation fails before the popup is pushed, which
                        // is why the CfServicesException handler pops nothing.
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAllAsync(true);

                        await DisplayAlert("Reset Password", "Unable to reset password", "OK");
                    }
                })
            };
        }
    }
}
