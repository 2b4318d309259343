/*
 * Tests the clock button on WoDetPage from start to finish. It covers a check-in refused outside
 * the geofence, the popup that asks for a technician count, the three check-out choices, and the
 * sync queue that replays each action to the in-process server. The app records each action as a
 * SyncLogTable row. The tests poll the newest row for that action's URL until the queue stores a
 * status, then read the order back from the server through CfServicesHub. The phone is moved by
 * setting FIELDTECH_LOCATION between taps.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FieldTech.Bll;
using FieldTech.Dal;
using FieldTech.Models;
using FieldTech.Tables;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace FieldTech.Tests.App
{
    /// <summary>
    /// Check-in and check-out through WoDetPage's clock, replayed to the server by the sync queue. Changes the
    /// server's WO-1001 (left on site) and WO-1004 (checked in and out).
    /// </summary>
    public class CheckInOutTests
    {
        // The sites of WO-1001 and WO-1004 (geofence 0.5 miles each); AppSession.Here is 0.97 miles from WO-1001.
        const string AtWo1001 = "41.8916,-87.6244";
        const string AtWo1004 = "41.8669,-87.6247";

        [Fact]
        public void CheckIn_RefusedOutsideTheGeofence_InsideAsksForTechniciansAndTheServerHasTheOrderOnSite()
        {
            using var s = new AppSession();
            var phone = s.SignIn();
            Open(phone, "WO-1001");
            phone.Tap("woDetClock.svg");
            // The default location is 0.97 miles from WO-1001, which is outside the 0.5-mile
            // geofence, so the tap is refused.
            Assert.Contains("You must be within 0.5 miles to check in or check out", phone.Show());
            phone.Answer("OK");

            // The new location is read on the next tap, so the same page can now check in.
            Environment.SetEnvironmentVariable("FIELDTECH_LOCATION", AtWo1001);
            phone.Tap("woDetClock.svg");
            // Enter with no count chosen leaves the popup open, and its first grid row, which
            // carries the prompt, is given Auto height.
            phone.Tap("Enter");
            var popup = PopupNavigation.Instance.PopupStack.Last();
            Assert.True(((Grid)popup.Content).RowDefinitions[0].Height.IsAuto, "Please select a value");
            phone.Type("NumberOfTechnicians", "2");
            phone.Tap("Enter");

            var screen = phone.Show();
            Assert.Contains("WoDetPage \"On Site\"", screen);
            Assert.Contains("[label] Checked In", screen);
            Assert.Contains("# of Techs: 2", screen);
            // A status of 200 marks a row the server accepted. The payload key is
            // numberOfTechnician, in the singular.
            var sent = Poll(() => SyncRow("/api/actions/checkin/WO-1001"), row => row.HttpStatusCode == 200);
            Assert.Contains("\"numberOfTechnician\":2", sent.SyncData);
            var order = ServerOrder("WO-1001");
            Assert.Equal(BusinessStatus.OnSite, order.Status);
            Assert.Equal(2, order.NumberOfTechnicians);
            // A five-minute window accepts any timestamp taken during this test run.
            Assert.True(order.CheckInTimestamp > DateTime.UtcNow.AddMinutes(-5));
        }

        /// <summary>
        /// "Yes" checks out straight away. The other two choices go through No, a reason and a
        /// note. On the server, WaitingForQuote still leaves the order Completed, while Incomplete
        /// puts it back to Open.
        /// </summary>
        [Theory]
        [InlineData("Yes", null, "Completed", BusinessStatus.Completed)]
        [InlineData("Deficiencies Remain", "Compressor needs a quote.", "WaitingForQuote", BusinessStatus.Completed)]
        [InlineData("Return Trip Required", "Part on order.", "Incomplete", BusinessStatus.Open)]
        public void CheckOut_QueuesItsStatusTimeAndNote_AndTheServerOrderFollows(string way, string note, string status, BusinessStatus serverStatus)
        {
            // Starting on WO-1004's site lets the check-in and the check-out both pass the
            // geofence without moving.
            using var s = new AppSession(AtWo1004);
            var phone = s.SignIn();
            Open(phone, "WO-1004");
            phone.Tap("woDetClock.svg");
            phone.Type("NumberOfTechnicians", "1");
            phone.Tap("Enter");
            phone.Tap("woDetClock.svg");
            if (way == "Yes")
            {
                phone.Tap("Yes");
            }
            else
            {
                phone.Tap("No");
                phone.Tap(way);
                phone.Type("NoteEditor", note);
                phone.Tap("OK");
            }

            var sent = Poll(() => SyncRow("/api/actions/checkout/WO-1004"), row => row.HttpStatusCode == 200);
            Assert.Contains($"\"status\":\"{status}\"", sent.SyncData);
            var order = ServerOrder("WO-1004");
            Assert.Equal(serverStatus, order.Status);
            if (note != null)
                Assert.Equal(note, order.Note);
            Assert.True(order.CheckOutTimestamp > DateTime.UtcNow.AddMinutes(-5));
        }

        [Fact]
        public void SyncQueue_RecordsARefusalWithARetry_AndSendsNothingBehindItUntilItIsOut()
        {
            using var s = new AppSession(AtWo1004);
            s.SignIn();
            var hub = new CfServicesHub();
            // WO-9999 is not in the seed, so the server answers 404. Because it is queued first,
            // it sits ahead of the WO-1004 row.
            hub.EnqueueCheckOut(new WorkOrderTable { WorkOrderNumber = "WO-9999" }, "Completed").Wait();
            hub.EnqueueCheckOut(new WorkOrderTable { WorkOrderNumber = "WO-1004", Note = "Sent after the refusal." }, "Completed").Wait();

            // A status of 0 means the row has not been sent yet. The poll stops at the first
            // status stored, whatever it is.
            var refused = Poll(() => SyncRow("/api/actions/checkout/WO-9999"), row => row.HttpStatusCode != 0);
            Assert.Equal(404, refused.HttpStatusCode);
            Assert.Equal(1, refused.RetryCount);
            // The WO-1004 row is still unsent while the refused row waits for its retry, so the
            // queue sends rows in order and stops at a failed one.
            Assert.Equal(0, SyncRow("/api/actions/checkout/WO-1004").HttpStatusCode);

            // Taken out of the queue, so that after its back-off the queue sends the next row.
            new WorkOrderDataStore().Update(refused, new { HttpStatusCode = 200 });
            Poll(() => SyncRow("/api/actions/checkout/WO-1004"), row => row.HttpStatusCode == 200);
            Assert.Equal("Sent after the refusal.", ServerOrder("WO-1004").Note);
        }

        static void Open(Phone phone, string workOrderNumber)
        {
            var screen = phone.Show();
            // Rows render as "[row N] ...". For "[row 3] … WO WO-1001", IndexOf(']') is 6, so
            // Substring(5, 1) gives "3". If no row matches, the whole screen is thrown as the
            // exception message.
            var row = screen.Split(Environment.NewLine).FirstOrDefault(line => line.StartsWith("[row ") && line.Contains("WO " + workOrderNumber)) ?? throw new Exception(screen);
            phone.Row(int.Parse(row.Substring(5, row.IndexOf(']') - 5)));
        }

        /// <summary>
        /// The highest SyncLogId is the newest row for the URL. First() needs the row to exist
        /// already when this is called.
        /// </summary>
        static SyncLogTable SyncRow(string relUrl) =>
            Orm.FieldTech.Table<SyncLogTable>().Where(row => row.RelUrl == relUrl).OrderByDescending(row => row.SyncLogId).First();

        /// <summary>
        /// Reads the server's orders around the same coordinates as AppSession.Here and requires
        /// exactly one order with the number.
        /// </summary>
        static WorkOrderDTO ServerOrder(string workOrderNumber) =>
            new CfServicesHub().WorkOrders(new Location(41.8781, -87.6298)).Result.Single(order => order.WorkOrderNumber == workOrderNumber);

        /// <summary>Reads until done, for at most 30 seconds: the queue backs off 15 seconds after a failed send.</summary>
        static T Poll<T>(Func<T> read, Func<T, bool> done)
        {
            var clock = Stopwatch.StartNew();
            var value = read();
            // The value is checked before any sleep. When time runs out the last value read is
            // still returned, so the caller's assert shows what was actually found.
            while (!done(value) && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(100);
                value = read();
            }
            return value;
        }
    }
}
