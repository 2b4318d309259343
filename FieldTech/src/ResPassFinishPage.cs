/*
 * Final reset-password screen whose back button returns the user to the root of the navigation
 * stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FieldTech.Tables;

namespace FieldTech
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResPassFinishPage : ContentPage
    {
		public ResPassFinishPage ()
		{
			InitializeComponent ();

			// Binding is set before the anonymous object is assigned and resolves once
			// BindingContext is set.
			ResetPasswordBackButton.SetBinding (Button.CommandProperty, "ButtonBackButtonCommand");
			BindingContext = new
			{
				ButtonBackButtonCommand = new Command(async(sender) =>
				{
					// Pops every page above the root, not just this one.
					await Navigation.PopToRootAsync();
				})
			};
		}
	}
}
