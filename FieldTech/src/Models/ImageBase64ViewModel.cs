namespace FieldTech.Models
{
    /// <summary>
    /// Body of an image upload; the names are the JSON keys.
    /// </summary>
    public class ImageBase64ViewModel
    {
        public int workOrderId { get; set; }
        public string fileName { get; set; }
        public string base64Data { get; set; }
        public string tag { get; set; }
        public string additionalData { get; set; }
    }
}
