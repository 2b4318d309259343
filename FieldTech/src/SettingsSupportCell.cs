namespace FieldTech
{
    using FieldTech.Bll;
    using FieldTech.Dal;
    using FieldTech.Tables;
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// Settings support cell
    /// </summary>
    public class SettingsSupportCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsSupportCell" /> class
        /// </summary>
        public SettingsSupportCell()
        {
        }

        /// <summary>
        /// On child added
        /// </summary>
        /// <param name="child">Child</param>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is StackLayout)
            {
                // Relies on the cell's layout order: the fourth child of the StackLayout must be
                // the Label, otherwise the cast yields null or the index throws.
                var label = (child as StackLayout).Children[3] as Label;
                var supportNumber = Settings.GetKey<string>("SupportNumber");
                // An empty or missing setting leaves the label's template text in place instead of
                // blanking it.
                if (!String.IsNullOrEmpty(supportNumber))
                {
                    label.Text = supportNumber;
                }
            }
        }

        /// <summary>
        /// On tap
        /// </summary>
        protected override void OnTapped()
        {
            base.OnTapped();
            this.ForceUpdateSize();
        }
    }
}
