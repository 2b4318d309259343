/*
 * A binding view model that turns one WorkOrderTable record into display text, colours, icon names
 * and a map-launch command. Every getter reads the public WorkOrderRecord field each time it is
 * called, so the field must be assigned before bindings evaluate. Every property over the record
 * except ScopeOfWork dereferences it without a null check. Check-in values prefer the JSON
 * TransactionLog when present and fall back to the record's own CheckInTimestamp otherwise.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows.Input;
using FieldTech.Tables;
using FieldTech.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldTech
{
    public class WoDetPageModel : INotifyPropertyChanged
    {
        private string source;
        /// <summary>
        /// The constructor only stores the image path, so WorkOrderRecord stays null until a caller
        /// assigns it.
        /// </summary>
        public WoDetPageModel(string source)
        {
            ImageSource = source;
        }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Nothing in this class calls this, so assigning WorkOrderRecord refreshes no binding
        /// unless the caller raises the change itself.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Public Variables
        public WorkOrderTable WorkOrderRecord;
        public bool IsCheckedIn { get { return WorkOrderRecord.BusinessStatus == BusinessStatus.OnSite; } }
        #endregion

        #region Commands
        /// <summary>
        /// These command properties are never assigned in this class and stay null until set from
        /// outside.
        /// </summary>
        public ICommand ImageTapCommand { get; set; }
        public ICommand ShowGalPage { get; set; }
        public ICommand MakePhoneCall { get; set; }
        public ICommand CheckIn { get; set; }
        #endregion

        #region WorkOrder Fields
        /// <summary>
        /// This is the only record property guarded for a null record; it yields an empty string
        /// then.
        /// </summary>
        public string ScopeOfWork => (WorkOrderRecord?.ScopeOfWork ?? "");

        public string StoreName => WorkOrderRecord.StoreName;
        public string Address => WorkOrderRecord.Address;
        public float? GeoFence => WorkOrderRecord.GeoFence;
        /// <summary>
        /// Missing parts get placeholders; for example, City null, State "TX" and Zip "75001" give
        /// "Unknown City, TX 75001".
        /// </summary>
        public string CityStateZip => (WorkOrderRecord.City ?? "Unknown City") + ", " + (WorkOrderRecord.State ?? "??") + " " + (WorkOrderRecord.Zip ?? "?????");
        public string WorkOrderNumber => WorkOrderRecord.WorkOrderNumber;

        public string WorkOrderExpiresSoonText
        {
            get
            {
                if (WorkOrderRecord.Priority == Priority.Emergency) return "";

                // TimeSpan.Days truncates toward zero: 12 hours late gives 0 ("Expires Soon"), 36
                // hours late gives 1 ("Past Due"), and due in 5.8 days gives -5 ("Expires Soon")
                // while 6 days gives -6 and an empty string.
                int daysLate = (DateTime.Now - WorkOrderRecord.DueDate.ToLocalTime()).Days;

                if (daysLate <= 0 && daysLate >= -5)
                    return "Expires Soon";

                if (daysLate > 0)
                    return "Past Due";

                return "";
            }
        }

        public string WorkOrderStartDate
        {
            get
            {
                // The "d" format is the current culture's short date pattern.
                return WorkOrderRecord.StartDate.ToLocalTime().ToString("d");
            }
        }

        public string WorkOrderType => WorkOrderRecord.WorkOrderType;

        public string WorkOrderDueText
        {
            get
            {
                if (WorkOrderRecord.Priority != Priority.Emergency)
                {
                    return WorkOrderRecord.DueDate.ToLocalTime().ToString("d");
                }

                return "EMERGENCY";
            }
        }

        public string NumberOfTechniciansText => $"# of Techs: {WorkOrderRecord.NumberOfTechnicians}";

        public string CheckInTechName
        {
            get
            {
                // An empty log and the literal text "null" both return an empty name without any
                // JSON parsing.
                if (string.IsNullOrEmpty(WorkOrderRecord.TransactionLog))
                    return "";

                if (WorkOrderRecord.TransactionLog == "null")
                    return "";

                // The log is parsed again on every read, and malformed JSON makes this getter
                // throw.
                var logInfo = JsonConvert.DeserializeObject<TransactionLogDTO>(WorkOrderRecord.TransactionLog);
                return logInfo?.TechName ?? "";
            }
        }

        public string CheckInDayText
        {
            get
            {
                // With no usable log, the date comes from the record's CheckInTimestamp.
                if (string.IsNullOrEmpty(WorkOrderRecord.TransactionLog))
                {
                    return WorkOrderRecord.CheckInTimestamp.ToLocalTime().ToString("d");
                }

                if (WorkOrderRecord.TransactionLog == "null")
                {
                    return WorkOrderRecord.CheckInTimestamp.ToLocalTime().ToString("d");
                }

                var logInfo = JsonConvert.DeserializeObject<TransactionLogDTO>(WorkOrderRecord.TransactionLog);

                // When a log is present, its DateTimestamp replaces CheckInTimestamp.
                return logInfo.DateTimestamp.ToLocalTime().ToString("d");
            }
        }

        public string CheckInTimeText
        {
            get
            {
                if (string.IsNullOrEmpty(WorkOrderRecord.TransactionLog))
                {
                    // This uses the same fallback as CheckInDayText, but with the "t" short time
                    // format.
                    return WorkOrderRecord.CheckInTimestamp.ToLocalTime().ToString("t");
                }

                if (WorkOrderRecord.TransactionLog == "null")
                {
                    return WorkOrderRecord.CheckInTimestamp.ToLocalTime().ToString("t");
                }

                var logInfo = JsonConvert.DeserializeObject<TransactionLogDTO>(WorkOrderRecord.TransactionLog);
                
                return logInfo.DateTimestamp.ToLocalTime().ToString("t");
            }
        }

        public Color WorkOrderDueColor
        {
            get
            {
                if (WorkOrderRecord.Priority != Priority.Emergency)
                {
                    // Both colour keys must exist in the application resources, or the indexer
                    // throws.
                    return (Color)App.Current.Resources["EvraLiaBlackColor"];
                }

                return (Color)App.Current.Resources["EvraLiaCorpRedColor"];
            }
        }

        public string PriorityPng
        {
            get
            {
                // Priorities not listed here get the transparent image instead of an SLA icon.
                switch (WorkOrderRecord.Priority)
                {
                    case Priority.Emergency:
                        return "sla_1.svg";
                    case Priority.Two:
                        return "sla_2.svg";
                    case Priority.Three:
                        return "sla_3.svg";
                    case Priority.Six:
                        return "sla_6.svg";
                    default:
                        return "sla_transparent.png";
                }
            }
        }
        #endregion

        #region Image fields

        /// <summary>
        /// This is a plain wrapper with no change notification, so later assignments do not reach
        /// an existing binding.
        /// </summary>
        public string ImageSource
        {
            get => source;
            set => source = value;
        }

        /// <summary>
        /// A new Command is built on each read of this property. It opens the platform map at the
        /// record's latitude and longitude, labelled with the store name, reading the record when
        /// it executes.
        /// </summary>
        public ICommand OnGpsImageTapped => new Command(async () =>
        {
            var location = new Location(this.WorkOrderRecord.Latitude, this.WorkOrderRecord.Longitude);
            var options = new MapLaunchOptions { Name = this.WorkOrderRecord.StoreName };

            await Map.OpenAsync(location, options);

        });
        #endregion
    }
}
