/*
 * Settings item exposing a command that dials the support number stored in settings.
 */
namespace FieldTech
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Essentials;
    using System.Windows.Input;
    using FieldTech.Bll;
    using FieldTech.Dal;

    /// <summary>
    /// Settings page support item
    /// </summary>
    public class SettingsPageSupportItem : SettingsPageItem
    {
        /// <summary>
        /// Handles the phone call command
        /// </summary>
        public ICommand MakePhoneCall
        {
            get
            {
                // A new Command is built on each read of the property.
                return new Command(() =>
                {
                    // Read when the command runs, so later setting changes apply.
                    var supportNumber = Settings.GetKey<string>("SupportNumber");
                    // Not awaited, so launch failures go unobserved.
                    Launcher.OpenAsync(new Uri("tel:" + supportNumber));
                });
            }
        }
    }
}
