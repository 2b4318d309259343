using FieldTech.Tables;
using Xamarin.Forms;

namespace FieldTech
{
    /// <summary>
    /// Picks the list template per work order from its business status.
    /// </summary>
    public class WorkOrderDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ValidTemplate { get; set; }
        public DataTemplate InvalidTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var workOrder = (WorkOrderTable)item;

            // Items must be WorkOrderTable, or the cast throws. An Open status gets
            // InvalidTemplate.
            return workOrder.BusinessStatus == BusinessStatus.Open ? InvalidTemplate : ValidTemplate;
        }
    }
}
