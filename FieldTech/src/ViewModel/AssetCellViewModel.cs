using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace FieldTech.ViewModel
{
    /// <summary>
    /// Cell view model for one asset row. The cell shows the first eight asset properties tagged
    /// assetlistshow, each as "Label: Value" when also tagged assetlistlabelshow, otherwise as the
    /// value alone. Values are read live from vmAsset.
    /// </summary>
    public class AssetCellViewModel : INotifyPropertyChanged
    {
        public Asset vmAsset;

        string statusIconName;

        public AssetCellViewModel(Asset asset, string statusIconName)
        {
            vmAsset = asset;
            this.statusIconName = statusIconName;
        }

        public string vmStatus => vmAsset.Status;
        public DateTime InspectedDate => vmAsset.InspectedDate;

        List<string> ListProperties => vmAsset.Properties
            .Where(p => p.VisibilityClaims.Contains(VisibilityClaimTags.assetlistshow.ToString()))
            .Select(p => p.VisibilityClaims.Contains(VisibilityClaimTags.assetlistlabelshow.ToString()) ? p.Label + ": " + p.Value : p.Value)
            .Take(8).ToList();

        string PropertyText(int index) => ListProperties.ElementAtOrDefault(index) ?? string.Empty;

        public string Property1 => PropertyText(0);
        public string Property2 => PropertyText(1);
        public string Property3 => PropertyText(2);
        public string Property4 => PropertyText(3);
        public string Property5 => PropertyText(4);
        public string Property6 => PropertyText(5);
        public string Property7 => PropertyText(6);
        public string Property8 => PropertyText(7);

        public bool Prop1Visible => ListProperties.Count > 0;
        public bool Prop2Visible => ListProperties.Count > 1;
        public bool Prop3Visible => ListProperties.Count > 2;
        public bool Prop4Visible => ListProperties.Count > 3;
        public bool Prop5Visible => ListProperties.Count > 4;
        public bool Prop6Visible => ListProperties.Count > 5;
        public bool Prop7Visible => ListProperties.Count > 6;
        public bool Prop8Visible => ListProperties.Count > 7;

        /// <summary>
        /// The icon file named by the survey's status icons; an asset with no icon shows none.
        /// </summary>
        public bool showStatusIcon => !string.IsNullOrWhiteSpace(statusIconName);
        public string AssetStatusIcon => statusIconName;

        /// <summary>
        /// Matches the lowered filter against the shown property texts.
        /// </summary>
        public bool Contains(string lowerFilter)
        {
            return ListProperties.Any(text => text != null && text.ToLowerInvariant().Contains(lowerFilter));
        }

        #region INotify implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty property name tells the bindings that every property changed.
        /// </summary>
        public void RaisePropertyChangeEvent()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
        #endregion
    }
}
