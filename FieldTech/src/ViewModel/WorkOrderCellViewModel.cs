/*
 * Wraps one WorkOrderTable record for a list cell, deriving its text, colors, priority icon,
 * due-date warning, distance from ReferencePoint and a search match. Every value is computed on
 * read from WorkOrderRecord and ReferencePoint, so nothing is cached. Assigning ReferencePoint
 * raises no event, so a caller must call OnPropertyChanged for Distance or MilesAway before bound
 * views refresh.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Essentials;
using FieldTech.Tables;

namespace FieldTech.ViewModel
{
    public class WorkOrderCellViewModel : INotifyPropertyChanged
    {
		/// <summary>
		/// Read by every derived property, so it must be non-null before any of them is read.
		/// </summary>
		public WorkOrderTable WorkOrderRecord;

		public string WorkOrderDTOStoreName => WorkOrderRecord.StoreName;
		public string WorkOrderDTODescription => WorkOrderRecord.ScopeOfWork;
		public string WorkOrderDTOType => WorkOrderRecord.WorkOrderType;

		public int WorkOrderId => WorkOrderRecord.WorkOrderId;
		public string WorkOrderNumber => WorkOrderRecord.WorkOrderNumber;

		public string WorkOrderStatusText => WorkOrderRecord.BusinessStatus.ToString();

        /// <summary>
        /// Emergency work orders use the red application resource and all others the black one;
        /// both keys must exist in the application's resources.
        /// </summary>
        public Color WorkOrderDueColor => WorkOrderRecord.Priority == Priority.Emergency ? (Color)Xamarin.Forms.Application.Current.Resources["EvraLiaCorpRedColor"] : (Color)Xamarin.Forms.Application.Current.Resources["EvraLiaBlackColor"];

		/// <summary>
		/// The warning window opens at local midnight five days before the due day and closes at
		/// the due time. For a due time of 14:00 on day D, the window starts at 00:00 on D-5. A
		/// read on D-3 is orange, a read after 14:00 on D is red, and a read before D-5 is
		/// transparent.
		/// </summary>
		public Color WorkOrderExpiresSoonColor {
			get {
				if (WorkOrderRecord.Priority == Priority.Emergency)
					return Color.Transparent;

				var dueDate = WorkOrderRecord.DueDate.ToLocalTime();

				var fiveDaysBeforeDue = dueDate.AddDays(-5);
				var expiresSoonStart = new DateTime(fiveDaysBeforeDue.Year, fiveDaysBeforeDue.Month, fiveDaysBeforeDue.Day, 0, 0, 0);

				// Once the first test below fails, this test is true from the due time on, which
				// gives the past-due color.
				var beforeExpiresSoonStart = expiresSoonStart.AddSeconds(-1);

                var now = DateTime.Now;

                if (now >= expiresSoonStart && now < dueDate)
                    return (Color)Xamarin.Forms.Application.Current.Resources["EvraLiaCorpOrangeColor"];

                if (now > beforeExpiresSoonStart)
                    return (Color)Xamarin.Forms.Application.Current.Resources["EvraLiaCorpRedColor"];

                return Color.Transparent;
            }
        }

		/// <summary>
		/// Follows WorkOrderExpiresSoonColor step for step, so the text and the color agree only if
		/// both are changed together.
		/// </summary>
		public string WorkOrderExpiresSoonText {
			get {
				if (WorkOrderRecord.Priority == Priority.Emergency)
					return "";

				var dueDate = WorkOrderRecord.DueDate.ToLocalTime();
				
				var fiveDaysBeforeDue = dueDate.AddDays(-5);
				var expiresSoonStart = new DateTime(fiveDaysBeforeDue.Year, fiveDaysBeforeDue.Month, fiveDaysBeforeDue.Day, 0, 0, 0);
				
				var beforeExpiresSoonStart = expiresSoonStart.AddSeconds(-1);

				var now = DateTime.Now;

				if (now >= expiresSoonStart && now < dueDate)
					return "Expires Soon";

				if (now > beforeExpiresSoonStart)
					return "Past Due";

				return "";
			}
		}

        public string WorkOrderStartDate => WorkOrderRecord.StartDate.ToLocalTime().ToString("d");

        /// <summary>
        /// Emergency orders show EMERGENCY in place of a date; all others show the due date in
        /// local short-date format.
        /// </summary>
        public string WorkOrderDueText => WorkOrderRecord.Priority != Priority.Emergency ? WorkOrderRecord.DueDate.ToLocalTime().ToString("d") : "EMERGENCY";

        public string PriorityText => WorkOrderRecord.Priority.ToString();
		
        /// <summary>
        /// Maps the four named priorities to their icons and any other value to a transparent
        /// placeholder.
        /// </summary>
        public string PriorityPng
        {
            get
            {
                switch (WorkOrderRecord.Priority)
                {
                    case Priority.Emergency: return "sla_1.svg";
                    case Priority.Two: return "sla_2.svg";
                    case Priority.Three: return "sla_3.svg";
                    case Priority.Six: return "sla_6.svg";
                    default: return "sla_transparent.png";
                }
            }
        }

        public string PriorityColor
        {
            get
            {
                switch (WorkOrderRecord.Priority)
                {
                    case Priority.Emergency: return "Red";
                    case Priority.Two: return "Orange";
                    case Priority.Three: return "Yellow";
                    case Priority.Six: return "Blue";
                    default: return "Transparent";
                }
            }
        }

        public BusinessStatus BusinessStatus => WorkOrderRecord.BusinessStatus;

		public Location ReferencePoint { get; set; } = null;

		public double? Distance
		{
			get
			{
				if (ReferencePoint == null)
					return null;

				// Spherical law of cosines: 0.0175 is about pi/180, turning degrees into radians,
				// and 3959 is the Earth's radius in miles, so the result is in miles.
				var workOrderLocation = new Location { Latitude = WorkOrderRecord.Latitude, Longitude = WorkOrderRecord.Longitude };

				// The cosine is capped at 1, since rounding can push it just past 1 at the same point.
				return Math.Acos(Math.Min(1,
							   (Math.Sin(workOrderLocation.Latitude * .0175) * Math.Sin(ReferencePoint.Latitude * .0175))
							  + (Math.Cos(workOrderLocation.Latitude * .0175) * Math.Cos(ReferencePoint.Latitude * .0175) * Math.Cos(ReferencePoint.Longitude * .0175 - workOrderLocation.Longitude * .0175)))) * 3959;
			}
		}

        public string MilesAway
        {
            get
            {
                var distance = Distance;

                if (!distance.HasValue)
                    return "? mi";

                // A missing distance has already returned "? mi". The value is rounded to one
                // decimal, formatted with at least one integer digit and padded to five
                // characters: 3.14159 gives "  3.1 mi", and 1234.56 gives "1234.6 mi" with no
                // padding.
                distance = Math.Round(distance.Value, 1);
				
                return distance.Value.ToString("##0.0").PadLeft(5) + " mi";
            }
        }

        public WorkOrderCellViewModel(WorkOrderTable wo)
        {
            WorkOrderRecord = wo;
        }

        #region INotify implementation

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Case-insensitive substring match of the filter against the store name, the work order
        /// number and the business status text, stopping at the first hit; a filter of "12" matches
        /// any number containing 12.
        /// </summary>
        public bool Contains(string filter)
        {
            var lowerFilter = filter.ToLowerInvariant();
			
            if (WorkOrderDTOStoreName.ToLowerInvariant().Contains(lowerFilter))
                return true;

            if (WorkOrderNumber.ToLowerInvariant().Contains(lowerFilter))
                return true;

            if (BusinessStatus.ToString().ToLowerInvariant().Contains(lowerFilter))
                return true;

            return false;
        }
    }
}
