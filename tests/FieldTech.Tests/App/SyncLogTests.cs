using System;
using System.IO;
using FieldTech.Dal;
using FieldTech.Tables;
using Xunit;

namespace FieldTech.Tests.App
{
    [Collection("Globals")]
    public class SyncLogTests
    {
        [Fact]
        public void OldestUnsentSyncLog_SkipsSentRowsAndKeepsAFailedRowWithItsRetryCount()
        {
            Globals.DocumentDir = Directory.CreateTempSubdirectory().FullName;
            Orm.Initialize();
            var store = new WorkOrderDataStore();
            var workOrder = new WorkOrderTable { WorkOrderRemoteId = 101 };
            foreach (var url in new[] { "/first", "/second", "/third" })
                store.InsertSyncLog(workOrder, url, "POST", "{}", "application/json");

            // As WorkOrderQueue records a success, then a failure.
            store.Update(store.OldestUnsentSyncLog(), new { HttpStatusCode = 200, SyncErrorDate = DateTime.UtcNow });
            var second = store.OldestUnsentSyncLog();
            store.Update(second, new { HttpStatusCode = 500, SyncErrorDate = DateTime.UtcNow, RetryCount = second.RetryCount + 1 });

            var next = store.OldestUnsentSyncLog();
            Assert.Equal("/second", next.RelUrl);
            Assert.Equal(1, next.RetryCount);
            Assert.Equal(101, next.WorkOrderId);
            Assert.True(store.HaveAnythinginSyncLog());

            store.Update(next, new { HttpStatusCode = 200 });
            store.Update(store.OldestUnsentSyncLog(), new { HttpStatusCode = 200 });
            Assert.Null(store.OldestUnsentSyncLog());
            Assert.False(store.HaveAnythinginSyncLog());
        }
    }
}
