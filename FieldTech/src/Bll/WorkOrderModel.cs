using System;
using System.Reflection;
using FieldTech.Tables;

namespace FieldTech.Bll
{
	public class WorkOrderModel
	{

		WorkOrderTable WorkOrderRecord = null;

		public WorkOrderModel(WorkOrderTable wo)
		{
			WorkOrderRecord = wo;
		}

		/// <summary>
		/// Each property of updates must exist on wo (a WorkOrderTable or a SyncLogTable) under the
		/// same name with an assignable type, or the copy throws.
		/// </summary>
		public static void MergeProperties(object wo, object updates)
		{
			Type type = updates.GetType();
			PropertyInfo[] properties = type.GetProperties();
			foreach(PropertyInfo p in properties)
			{
                string name = p.Name;
				var v = updates.GetType().GetProperty(name).GetValue(updates);
				wo.GetType().GetProperty(name).SetValue(wo, v);
            }
		}
    }
}
