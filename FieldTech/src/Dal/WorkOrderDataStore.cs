using System;
using System.Collections.Generic;
using System.Linq;
using FieldTech.Bll;
using FieldTech.Models;
using FieldTech.Tables;
using Newtonsoft.Json;

namespace FieldTech.Dal
{
    /// <summary>
    /// Reads and writes work orders and the sync log through Orm.FieldTech.
    /// </summary>
    public class WorkOrderDataStore
    {
        public WorkOrderTable Select(int workOrderId)
        {
            return Orm.FieldTech.Find<WorkOrderTable>(workOrderId);
        }

        public WorkOrderTable SelectByRemoteId(int workOrderRemoteId)
        {
            return Orm.FieldTech.Table<WorkOrderTable>().Where(v => v.WorkOrderRemoteId == workOrderRemoteId).FirstOrDefault();
        }

        public WorkOrderTable WorkOrderRecordByWorkOrderNumber(string workOrderNumber)
        {
            return Orm.FieldTech.Table<WorkOrderTable>().Where(v => v.WorkOrderNumber == workOrderNumber).FirstOrDefault();
        }

        public List<WorkOrderTable> ListOfWorkOrders()
        {
            return Orm.FieldTech.Table<WorkOrderTable>().ToList();
        }

        /// <summary>
        /// Replaces every stored work order with the server's list. Image lists are stored as JSON
        /// arrays ("[]" when none) and the transaction log as its JSON object, or null. Holds
        /// Orm.FieldTechCriticalRegion, the region the sync queue's image upload takes before it
        /// reads and updates a work order, so the upload never sees the table emptied.
        /// </summary>
        public void ReplaceAllWorkOrderTable(List<WorkOrderDTO> workOrders)
        {
            var now = DateTime.UtcNow;
            Orm.FieldTechCriticalRegion.Wait();
            try
            {
                Orm.FieldTech.RunInTransaction(() =>
                {
                    Orm.FieldTech.DeleteAll<WorkOrderTable>();
                    Orm.FieldTech.InsertAll(workOrders.Select(dto => new WorkOrderTable
                    {
                        WorkOrderRemoteId = dto.Id,
                        BusinessStatus = dto.Status,
                        WorkOrderNumber = dto.WorkOrderNumber,
                        Priority = dto.Priority,
                        DueDate = dto.DueDate,
                        StartDate = dto.StartDate,
                        Address = dto.Address,
                        City = dto.City,
                        State = dto.State,
                        Zip = dto.Zip,
                        StoreName = dto.StoreName,
                        ScopeOfWork = dto.ScopeOfWork,
                        NumberOfTechnicians = dto.NumberOfTechnicians,
                        Latitude = dto.Latitude,
                        Longitude = dto.Longitude,
                        GeoFence = dto.GeoFence,
                        Note = dto.Note,
                        CheckInTimestamp = dto.CheckInTimestamp.GetValueOrDefault(),
                        CheckOutTimestamp = dto.CheckOutTimestamp.GetValueOrDefault(),
                        BeforeImageUrl = JsonConvert.SerializeObject(dto.BeforeImageUrl ?? new List<string>()),
                        AfterImageUrl = JsonConvert.SerializeObject(dto.AfterImageUrl ?? new List<string>()),
                        DocumentUrl = dto.DocumentUrl,
                        WorkOrderType = dto.WorkOrderType,
                        TransactionLog = dto.TransactionLog == null ? null : JsonConvert.SerializeObject(dto.TransactionLog),
                        Updated = now,
                        Inserted = now
                    }), false);
                });
            }
            finally
            {
                Orm.FieldTechCriticalRegion.Release();
            }
        }

        /// <summary>
        /// Copies each property of updates onto workOrder, then saves it.
        /// </summary>
        public void Update(WorkOrderTable workOrder, object updates)
        {
            WorkOrderModel.MergeProperties(workOrder, updates);
            workOrder.Updated = DateTime.UtcNow;
            Orm.FieldTech.Update(workOrder);
        }

        /// <summary>
        /// Copies each property of updates onto syncLog, then saves it.
        /// </summary>
        public void Update(SyncLogTable syncLog, object updates)
        {
            WorkOrderModel.MergeProperties(syncLog, updates);
            syncLog.Updated = DateTime.UtcNow;
            Orm.FieldTech.Update(syncLog);
        }

        /// <summary>
        /// Queues a request for the sync queue, keyed by the work order's remote id.
        /// </summary>
        public void InsertSyncLog(WorkOrderTable workOrder, string relUrl, string syncAction, string syncData, string contentType)
        {
            var now = DateTime.UtcNow;
            Orm.FieldTech.Insert(new SyncLogTable
            {
                WorkOrderId = workOrder.WorkOrderRemoteId,
                RelUrl = relUrl,
                SyncAction = syncAction,
                SyncData = syncData,
                ContentType = contentType,
                Updated = now,
                Inserted = now
            });
        }

        /// <summary>
        /// The first queued request not yet sent, or null.
        /// </summary>
        public SyncLogTable OldestUnsentSyncLog()
        {
            return Orm.FieldTech.Table<SyncLogTable>().Where(v => v.HttpStatusCode != 200).OrderBy(v => v.SyncLogId).FirstOrDefault();
        }

        public bool HaveAnythingInSyncLog()
        {
            return Orm.FieldTech.Table<SyncLogTable>().Where(v => v.HttpStatusCode != 200).Count() > 0;
        }
    }
}
