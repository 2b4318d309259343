/*
 * Runs one background loop that sends queued sync-log records to the server, one record per pass.
 * Start creates the single static WorkOrderQueue on first call and starts the loop with Task.Run,
 * returning without waiting for it. Each pass waits, skips while Globals.AccountBucket has no
 * "emailAddress", takes the oldest unsent record from WorkOrderDataStore and sends it through
 * CfServicesHub. It then writes the status code, time and retry count back onto that record. The
 * shared success flag sets the length of the next wait.
 */
using System;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;

using FieldTech.Dal;
using FieldTech.Tables;


namespace FieldTech.Bll
{
    public class WorkOrderQueue
    {
        protected static WorkOrderQueue Jobs;
        public static void Start()
        {
            // I'm disinclined to wait for each task queue thing to start before returning
            // mostly because it could wait forever.
            if (Jobs == null)
            {
                // Create the first, then tel it to resolve the queue.
                Jobs = new WorkOrderQueue();

				Jobs.SyncEngine();
            }
        }

        public WorkOrderQueue()
        {
        }

        protected void SyncEngine()
        {
            Task.Run(async () =>
            {
                var wods = new WorkOrderDataStore();
                var hub = new CfServicesHub();
                // Of the "SyncFrequencySeconds" rows, the one with the highest Scope wins; if
                // there is no row or its Value is null, "15.0" is used.
                var syncFreq = Orm.FieldTech.Table<SettingTable>()
                    .Where(v => v.Key == "SyncFrequencySeconds")
                    .OrderByDescending(v => (int)v.Scope)
                    .FirstOrDefault()?.Value ?? "15.0";
                // Parsing with the invariant culture reads "15.0" as 15 seconds on any device
                // locale, giving 15000 ms. A value that is not a number makes Parse throw before
                // the loop starts, which ends the task.
                double syncTime = double.Parse(syncFreq, System.Globalization.CultureInfo.InvariantCulture) * 1000;
                // Starting true makes the first pass wait only 250 ms.
                bool success = true;

                while(true)
                {
                    SyncLogTable syncLog = null;
                    try
                    {
                        // otherwise just wait and try again
                        if (wods.HaveAnythingInSyncLog() && success)
                        {
                            await Task.Delay(250);
						}
                        else
						{
                            // The wait is 250 ms unless the last send failed; after a failure it
                            // is syncTime, e.g. 15000 ms with the default setting.
                            double delay = success ? 250 : syncTime;
                            await Task.Delay((int)delay);
                        }

                        // Don't bother sending until we have an email wired.
                        if (!Globals.AccountBucket.ContainsKey("emailAddress"))
                        {
                            // Continuing here skips the fetch, so nothing is sent until the email
                            // key exists.
                            continue;
                        }

                        // we already logged the error in the subroutine.
                        syncLog = wods.OldestUnsentSyncLog();
					}
					catch(Exception x)
					{
						// An exception from the wait or the fetch is only logged; syncLog stays
						// null, so the pass ends without a send.
						App.Debug(x.Message);
                    }

                    if (syncLog == null)
                    {
                        continue;
					}

                    // A failure while recording a failed send is caught here too, so the loop
                    // and the queue go on.
                    try
                    {
                        try
                        {

                            // A false result is handled as a failure, the same as an exception.
                            bool syncAttempt = await hub.SendSyncLog(syncLog);

                            if (syncAttempt)
                            {
                                var obj = new
                                {
                                    HttpStatusCode = 200,
                                    SyncErrorDate = DateTime.UtcNow
                                };
                                // A success writes 200 and the time but leaves RetryCount as it
                                // is.
                                wods.Update(syncLog, obj);
                                App.Debug("200:" + syncLog.RelUrl);
                                success = true;
                            }
                            else
                            {
                                // A false result writes 500 and raises RetryCount by one, and
                                // clearing success makes the next wait syncTime.
                                var obj = new
                                {
                                    HttpStatusCode = 500,
                                    SyncErrorDate = DateTime.UtcNow,
                                    RetryCount = syncLog.RetryCount + 1
                                };
                                wods.Update(syncLog, obj);
                                App.Debug("500:" + syncLog.RelUrl);
                                success = false;
                            }
                        }
                        catch (WebException serverErr)
                        {
                            success = false;
                            App.Debug(serverErr.Message);

                            // Response is null when no reply arrived. In that case Ambiguous (300)
                            // is written instead of a real status.
                            var rsp = (HttpWebResponse)serverErr.Response;
                        
                            var obj = new
                            {
                                HttpStatusCode = (int)(rsp?.StatusCode ?? HttpStatusCode.Ambiguous),
                                SyncErrorDate = DateTime.UtcNow,
                                RetryCount = syncLog.RetryCount + 1
                            };

                            wods.Update(syncLog, obj);
                            App.Debug("???:" + syncLog.RelUrl);

                        }
                        catch (Exception err)
                        {
                            success = false;
                            App.Debug(err.Message);
                            // Any other exception is written as 1000, outside the range of HTTP
                            // status codes.
                            var obj = new
                            {
                                HttpStatusCode = 1000,
                                SyncErrorDate = DateTime.UtcNow,
                                RetryCount = syncLog.RetryCount + 1
                            };
                            wods.Update(syncLog, obj);
                            App.Debug("???:" + syncLog.RelUrl);
                        }
                        finally
                        {
                            // Runs whatever the outcome, logging what was attempted.
                            App.Debug(syncLog.SyncAction + " - " + syncLog.ContentType + " - " + syncLog.SyncData);
                        }
                    }
                    catch (Exception x)
                    {
                        App.Debug(x.Message);
                    }

                    // we want to only try one over the network.
                    syncLog = null;
                    // Each pass sends at most one record, and the next one waits for the next
                    // delay.
                    continue;

                }
            });
        }
    }
}
