namespace FieldTech.Models
{
    /// <summary>
    /// An offer as the server sends it.
    /// </summary>
    public class OfferModel
    {
        public string Id { get; set; }
        public string Address { get; set; }
        public string Description { get; set; }
        public string Branchid { get; set; }
        public string Branchnumber { get; set; }
        public string Branchdescription { get; set; }
        public string StoreName { get; set; }

        /// <summary>
        /// Miles from the position the offers were asked for.
        /// </summary>
        public double Distance { get; set; }
        public string WorkOrderType { get; set; }

        /// <summary>
        /// "Open", "Accepted" or "Declined".
        /// </summary>
        public string Status { get; set; }
        public string WorkOrderNumber { get; set; }
        public string DeadlineDate { get; set; }
        public string ExpirationDate { get; set; }

        /// <summary>
        /// An int written as text.
        /// </summary>
        public string ServiceLevel { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
