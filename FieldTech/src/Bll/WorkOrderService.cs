/*
 * Talks to the work-order server over HTTP on port 5000 of RemoteHost. It posts one work order as
 * JSON to the Update path keyed by its WorkOrderId, or reads the full list from the Read path.
 * Each call builds a fresh client and keeps the response in LastResponseMessage so callers can
 * inspect the status afterwards.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;

using FieldTech.Tables;
using System.Text;



namespace FieldTech.Bll
{
	public class WorkOrderService
	{
		static public string RemoteHost = "192.168.41.27";

		public HttpResponseMessage LastResponseMessage = null;

		public WorkOrderService()
		{
		}

		public HttpClient GetClient()
		{
			HttpClient client = new HttpClient();
			// Reading a response body larger than 256000 bytes fails.
			client.MaxResponseContentBufferSize = 256000;
			return client;
		}

		public async Task<bool> SyncWorkOrder(WorkOrderTable wo)
		{
			string json = JsonConvert.SerializeObject(wo);
			var content = new StringContent(json, Encoding.UTF8, "application/json");

			var client = GetClient();
			LastResponseMessage = await client.PostAsync(
				string.Format("http://{0}:5000/v1/Update/{1}", RemoteHost, wo.WorkOrderId),
				content);
			return LastResponseMessage.IsSuccessStatusCode;
		}

		public async Task<System.Collections.Generic.List<WorkOrderTable>> ListOfWorkOrdersAsync()
		{
            var client = GetClient();
            LastResponseMessage =
				await client.GetAsync("http://" + RemoteHost + ":5000/v1/Read");

			if (LastResponseMessage.IsSuccessStatusCode)
			{
				string content = await LastResponseMessage.Content.ReadAsStringAsync();
				return JsonConvert.DeserializeObject<System.Collections.Generic.List<WorkOrderTable>>(content);
			}
			else
			{
				// A non-success status returns null instead of throwing, so callers must check for
				// null.
				return null;
			}
		}

	}

}
