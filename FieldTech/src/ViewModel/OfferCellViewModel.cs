/*
 * Wraps one OfferModel for display in an offer list cell, exposing its fields as read-only
 * properties and turning the service level and status into display values. Every getter reads the
 * model on each access, and no property raises PropertyChanged, so later changes to the model
 * appear only when a binding reads again.
 */
using FieldTech.Models;
using System;
using System.ComponentModel;

namespace FieldTech.ViewModel
{
    public class OfferCellViewModel : INotifyPropertyChanged
    {
        public string vmAddress
        {
            get { return offerModel.Address; }
        }
        public string vmDescription
        {
            get { return offerModel.Description; }
        }
        public string vmBranchNumber
        {
            get { return offerModel.Branchnumber; }
        }
        public string vmBranchDescription
        {
            get { return offerModel.Branchdescription; }
        }

        /// <summary>
        /// Maps the parsed service level to an icon file: only 1, 2, 3 and 6 have their own icon,
        /// and 0 (no level), 4, 5 or any other value gets the transparent image.
        /// </summary>
        public string vmPriority
        {
            get {
                switch(priority)
                {
                    case 1:
                        return "sla_1.svg";
                    case 2:
                        return "sla_2.svg";
                    case 3:
                        return "sla_3.svg";
                    case 6:
                        return "sla_6.svg";
                    default:
                        return "sla_transparent.png";
                }
            }
        }
        public string vmStoreName
        {
            get { return offerModel.StoreName; }
        }
        public double vmDistance
        {
            // Rounds to two decimals for display; for example, 3.14159 becomes 3.14.
            get { return Math.Round(offerModel.Distance, 2); }
        }
        public string vmWorkOrderType
        {
            get { return offerModel.WorkOrderType; }
        }
        /// <summary>
        /// Turns service status names into the labels the offers list filters on: Open shows as
        /// Available and Accepted as Pending, and any other status passes through unchanged.
        /// </summary>
        public string vmStatus
        {
            get {
                switch(offerModel.Status)
                {
                    case "Open":
                        return "Available";
                    case "Accepted":
                        return "Pending";
                    default:
                        return offerModel.Status;
                }
            }
        }
        public string vmWorkOrderNumber
        {
            get { return offerModel.WorkOrderNumber; }
        }
        public string vmDeadline
        {
            get { return offerModel.DeadlineDate; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public OfferModel offerModel;

        int priority;
        public OfferCellViewModel(OfferModel offer)
        {
            offerModel = offer;
            // Parsed once here: a null or empty ServiceLevel means 0, and any other text must be a
            // valid integer or int.Parse throws and the cell is not built.
            priority = offerModel.ServiceLevel == null || offerModel.ServiceLevel == string.Empty ? 0 : int.Parse(offerModel.ServiceLevel);
        }
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
