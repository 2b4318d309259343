/*
 * Builds a registration screen whose view model carries two commands: one checks the entered
 * fields and then asks the service hub to register the user, the other shows a fixed info alert.
 * Every validation rule throws an Exception whose message becomes the alert text, and the handler
 * then returns before any registration is attempted. Registration pushes a loading popup first,
 * and each exit path takes it off the popup stack around its alert. The commands read their data
 * back through BindingContext when they run, so they depend on the view model assigned at the end
 * of the constructor.
 */
using FieldTech.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using System.Net.Mail;
using FieldTech.Bll;
using Rg.Plugins.Popup.Services;

namespace FieldTech
{
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();
            // The path is resolved against BindingContext, so the button only gets a command once
            // the view model is assigned at the end of the constructor.
            RegisterButton.SetBinding(Button.CommandProperty, "ButtonRegisterCommand");
            AuthRegViewModel viewModel = new AuthRegViewModel()
            {   
                ButtonRegisterCommand = new Command(async (sender) => 
                {
                    try
                    {
                        // validate
                        AuthRegViewModel vm = this.BindingContext as AuthRegViewModel;
                        // Maps each view model property name to the message shown when that
                        // property is blank; the loop below stops at the first blank one.
                        Dictionary<string, string> validate = new Dictionary<string, string>();
                        validate.Add("FirstName", "No First name found");
                        validate.Add("LastName", "No Last name found");
                        validate.Add("EmailAddress", "No Email address found");
                        validate.Add("ConfirmEmailAddress", "No Confirm email address found");
                        validate.Add("Password", "No password found");
                        validate.Add("ConfirmPassword", "No confirm password found");
                        validate.Add("AffiliateId", "No branch id found");
                        foreach (KeyValuePair<string, string> pair in validate)
                        {
                            // The property is found by name through reflection and its value is
                            // cast to string; null, empty and whitespace-only values all fail.
                            if (String.IsNullOrWhiteSpace((string)(vm.GetType().GetProperty(pair.Key).GetValue(vm))))
                            {
                                throw new Exception(pair.Value);
                            }
                        }
                        if (vm.EmailAddress != vm.ConfirmEmailAddress)
                        {
                            throw new Exception("Email addressses don't match");
                        }
                        // Runs before the trim below, so " Abc12345" and "Abc12345" are rejected
                        // even though they would match once trimmed.
                        if (vm.Password != vm.ConfirmPassword)
                        {
                            throw new Exception("Passwords don't match");
                        }
                        // strip leading and trailing spaces from the password
                        vm.Password = vm.Password.Trim();
                        // check email address formatting
                        try
                        {
                            // The lowercased copy is only parsed; a malformed address makes the
                            // constructor throw, and the catch turns that into the message below.
                            // vm.EmailAddress itself is left as entered.
                            MailAddress address = new MailAddress(vm.EmailAddress.ToLower());
                            if (address == null)
                            {
                                throw new Exception("Valid email address must be entered");
                            }
                        }
                        catch
                        {
                            throw new Exception("Valid email address must be entered");
                        }
                        // check strong password
                        try
                        {
                            // Each failed rule throws a bare Exception that the catch replaces
                            // with one shared message. "abcdefgh" fails at the uppercase check,
                            // while "Abcdefg1" passes all four checks, with the length taken after
                            // trimming.
                            if (!Regex.Match(vm.Password, "[a-z]").Success)
                            {
                                throw new Exception();
                            }
                            if (!Regex.Match(vm.Password, "[A-Z]").Success)
                            {
                                throw new Exception();
                            }
                            if (!Regex.Match(vm.Password, "[0-9]").Success)
                            {
                                throw new Exception();
                            }
                            if (vm.Password.Length < 8)
                            {
                                throw new Exception();
                            }
                        }
                        catch
                        {
                            throw new Exception("Password must meet requirements: At least 8 characters, include upper case letter, lower case letter, one number, and one non alphanumeric character.");
                        }
                    }
                    catch(Exception ex)
                    {
                        // dismiss the loading indicator if displaying
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            // Validation runs before the loading popup is pushed, so the stack
                            // count decides whether anything needs removing.
                            await PopupNavigation.Instance.PopAsync();
                        }
                        await DisplayAlert("Registration", ex.Message, "OK");
                        // Returning here keeps a failed validation from reaching the registration
                        // block.
                        return;
                    }
                    // register
                    try
                    {
                        // Reads the context again, so the values sent include the trimmed password
                        // set during validation.
                        AuthRegViewModel vm = this.BindingContext as AuthRegViewModel;
                        // The popup is pushed before the service call, and the catch blocks below
                        // use PopupStack.Count to tell whether it is still showing.
                        await PopupNavigation.Instance.PushAsync(new PopupPage(null));
                        CfServicesHub cfsh = new CfServicesHub();
                        bool regResult = await cfsh.Register(vm.FirstName, vm.LastName, vm.EmailAddress, vm.Password, vm.AffiliateId);
                        if (regResult == true)
                        {
                            // The alert waits for the user's OK; only then is the popup removed
                            // and this page popped, returning to the previous page.
                            await DisplayAlert("Registration", "Thank you for registering.  Your account is pending approval.  Please contact your administrator before logging in.", "OK");
                            // dismiss loading indicator
                            await PopupNavigation.Instance.PopAsync();
                            // clear the register page
                            await this.Navigation.PopAsync();
                        }
                        else
                        {
                            // The popup is popped before throwing so the catch below finds an empty
                            // stack and does not pop the page.
                            await PopupNavigation.Instance.PopAsync();
                            throw new CfServicesException("Register unsuccessful");
                        }
                    }
                    catch (CfServicesException cfsex)
                    {
                        if (PopupNavigation.Instance.PopupStack.Count != 0)
                        {
                            // PopAllAsync removes every popup still on the stack, not just the top
                            // one.
                            await PopupNavigation.Instance.PopAllAsync();
                        }
                        await DisplayAlert("Registration", cfsex.Message, "OK");
                    }
                    catch(Exception ex)
                    {
                        // log the exception
                        App.Debug(ex.Message);
                        // remove the loading indicator if displaying
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            // This catch also receives failures from the service call and from the
                            // navigation calls in the success path.
                            await PopupNavigation.Instance.PopAsync();
                        }
                        // Every exception other than CfServicesException is reported as no Internet
                        // connection.
                        await DisplayAlert("Registration", "Unable to register, no Internet connection detected", "OK");
                    }
                }),
                InfoImageTapCommand = new Command(async (object sender) => 
                {
                    // A fixed message; the command does nothing else.
                    await DisplayAlert("Info", "Call Brightline Services for your Affiliate Branch ID 555-010-0000", "OK");
                    return;
                })
            };
            // The view model is assigned last, and both commands look up BindingContext only when
            // they run.
            this.BindingContext = viewModel;            
        }
    }
}
