/*
 * Checks WorkOrderDataStore.ReplaceAllWorkOrderTable against a fresh temporary database. A
 * deserialized server reply replaces earlier rows and is mapped into stored columns, with the
 * image lists and the transaction log kept as JSON text. The critical region is held during the
 * swap and released afterward. xUnit creates a new instance for each test, so the constructor's
 * new folder gives every test an empty database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FieldTech.Dal;
using FieldTech.Models;
using Newtonsoft.Json;
using Xunit;

namespace FieldTech.Tests.App
{
    [Collection("Globals")]
    public class WorkOrderDataStoreTests
    {
        /// <summary>
        /// The second order leaves out most fields and sets geoFence and transactionLog to null, so
        /// its row shows the stored defaults.
        /// </summary>
        const string Reply = @"[
 {""id"":101,""workOrderNumber"":""WO-1001"",""status"":""OnSite"",""priority"":1,""dueDate"":""2026-12-20T17:00:00Z"",
  ""storeName"":""Store 1"",""latitude"":41.88,""longitude"":-87.63,""geoFence"":0.5,""checkInTimestamp"":null,
  ""beforeImageUrl"":[""/api/image/file/b1.jpg""],""afterImageUrl"":[],""documentUrl"":""/api/document/WO-1001.pdf"",
  ""transactionLog"":{""id"":7,""techName"":""Pat Tech"",""dateTimestamp"":""2026-12-12T15:04:05Z""}},
 {""id"":102,""workOrderNumber"":""WO-1002"",""status"":""Completed"",""priority"":6,""geoFence"":null,""transactionLog"":null}
]";

        readonly WorkOrderDataStore store = new WorkOrderDataStore();

        public WorkOrderDataStoreTests()
        {
            Globals.DocumentDir = Directory.CreateTempSubdirectory().FullName;
            Orm.Initialize();
        }

        [Fact]
        public void ReplaceAllWorkOrderTable_StoresTheServerReplyInPlaceOfOldRows()
        {
            // The seeded "OLD" row must be gone after the second call.
            store.ReplaceAllWorkOrderTable(new List<WorkOrderDTO> { new WorkOrderDTO { Id = 5, WorkOrderNumber = "OLD" } });
            store.ReplaceAllWorkOrderTable(JsonConvert.DeserializeObject<List<WorkOrderDTO>>(Reply));

            // OrderBy is used because the order in which rows come back is not part of the check.
            Assert.Equal(new[] { "WO-1001", "WO-1002" }, store.ListOfWorkOrders().Select(v => v.WorkOrderNumber).OrderBy(v => v));
            var first = store.WorkOrderRecordByWorkOrderNumber("WO-1001");
            Assert.Equal(101, first.WorkOrderRemoteId);
            Assert.Equal(BusinessStatus.OnSite, first.BusinessStatus);
            // The Z-suffixed due time is expected back as a DateTime with the same clock fields.
            Assert.Equal(new DateTime(2026, 12, 20, 17, 0, 0), first.DueDate);
            Assert.Equal(0.5f, first.GeoFence);
            Assert.Equal(new[] { "/api/image/file/b1.jpg" }, JsonConvert.DeserializeObject<List<string>>(first.BeforeImageUrl));
            // An empty list is stored as "[]". The second order shows that a missing list also
            // becomes "[]", while a missing log stays null.
            Assert.Equal("[]", first.AfterImageUrl);
            Assert.Equal("Pat Tech", JsonConvert.DeserializeObject<TransactionLogDTO>(first.TransactionLog).TechName);

            var second = store.SelectByRemoteId(102);
            Assert.Equal(BusinessStatus.Completed, second.BusinessStatus);
            Assert.Null(second.GeoFence);
            Assert.Equal("[]", second.BeforeImageUrl);
            Assert.Null(second.TransactionLog);
        }

        // Serialized while the old rows are deleted and the new ones not yet inserted, so the
        // stored log records whether the sync queue's image upload could enter the region then.
        class RegionProbe : TransactionLogDTO
        {
            /// <summary>
            /// Json.NET reads this property while serializing the probe, so the stored value is the
            /// count at that moment; 0 means the region's slot is taken.
            /// </summary>
            public bool RegionHeld => Orm.FieldTechCriticalRegion.CurrentCount == 0;
        }

        [Fact]
        public void ReplaceAllWorkOrderTable_HoldsTheCriticalRegionWhileTheTableIsReplaced()
        {
            // Id 102 lets the row be read back with SelectByRemoteId.
            store.ReplaceAllWorkOrderTable(new List<WorkOrderDTO> { new WorkOrderDTO { Id = 102, TransactionLog = new RegionProbe() } });

            // The comparison ignores case because the casing of the property name in the stored
            // JSON is not being checked.
            Assert.Contains("\"RegionHeld\":true", store.SelectByRemoteId(102).TransactionLog, StringComparison.OrdinalIgnoreCase);
            Assert.Equal(1, Orm.FieldTechCriticalRegion.CurrentCount);
        }
    }
}
