// Stand-in for the back-end server that FieldTech's Bll/CfServicesHub.cs calls under /cfserviceshub/v1.0:
// accounts and session cookies, claims, settings, work orders and offers near a position, offer
// accept/decline, surveys, uploaded images and check-in/check-out. State lives in memory, loaded on
// each start from the JSON seed files in Data/ (never written back).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace FieldTech.Server
{
    public static class CfServicesHubServer
    {
        public const string RelUrlBase = "/cfserviceshub/v1.0";
        public const string SessionCookieName = "FieldTechSession";

        static HubState current;

        /// <summary>Puts the last started server back to its seed data; its sessions stay signed in.</summary>
        public static void Reset() => current.Locked(() => { current.Load(); return Results.Ok(); });

        /// <summary>
        /// Starts the server on the given address (port 0 picks a free port; read app.Urls after
        /// this returns) with state loaded from dataDir (default: Data beside the assembly).
        /// Stop it with StopAsync or DisposeAsync.
        /// </summary>
        public static WebApplication Start(string url = "http://127.0.0.1:0", string dataDir = null)
        {
            var state = current = new HubState(dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var hub = app.MapGroup(RelUrlBase);

            hub.MapPost("/Account/Register", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                return state.Locked(() => state.Register(context, form));
            });
            hub.MapPost("/Account/Login", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                return state.Locked(() => state.Login(context, form));
            });
            hub.MapPost("/Account/introspect", (HttpContext context) =>
                state.SignedIn(context, account => Json(account["claims"])));
            hub.MapPost("/Account/ForgotPassword", async (HttpContext context) =>
            {
                var email = Text(await Body(context), "email");
                return state.Locked(() => Results.Text(email != null && state.Accounts.ContainsKey(email) ? "success" : "No account was found for this email address."));
            });
            hub.MapPost("/Account/GetAccountInformation", (HttpContext context) =>
                state.SignedIn(context, account => Json(new JsonObject { ["firstName"] = Text(account, "firstName"), ["lastName"] = Text(account, "lastName"), ["email"] = Text(account, "email") })));
            hub.MapPost("/Account/UpdateAccountInformation", async (HttpContext context) =>
            {
                var body = await Body(context);
                return state.SignedIn(context, account =>
                {
                    account["firstName"] = Text(body, "firstName");
                    account["lastName"] = Text(body, "lastName");
                    return Results.Text("Success");
                });
            });

            hub.MapGet("/Api/Settings", (HttpContext context) => state.SignedIn(context, account => Json(state.Settings)));
            hub.MapGet("/Api/WorkOrder/{radius}/{latitude}/{longitude}", (HttpContext context, string radius, string latitude, string longitude) =>
                state.SignedIn(context, account => Json(Near(state.WorkOrders, radius, latitude, longitude, null))));
            hub.MapGet("/Api/mobileoffer/getoffers/{radius}/{latitude}/{longitude}", (HttpContext context, string radius, string latitude, string longitude) =>
                state.SignedIn(context, account => Json(Near(state.Offers.Where(o => Text(o, "status") != "Declined"), radius, latitude, longitude, "distance"))));
            hub.MapPost("/Api/mobileoffer/acceptoffer/{offerId}", (HttpContext context, string offerId) =>
                state.SignedIn(context, account => state.ChangeOffer(offerId, null, "Accepted")));
            hub.MapPost("/Api/mobileoffer/acceptofferbranch/{offerId}/{branchId}", (HttpContext context, string offerId, string branchId) =>
                state.SignedIn(context, account => state.ChangeOffer(offerId, branchId, "Accepted")));
            hub.MapPost("/Api/mobileoffer/declineoffer/{offerId}", (HttpContext context, string offerId) =>
                state.SignedIn(context, account => state.ChangeOffer(offerId, null, "Declined")));
            hub.MapPost("/Api/mobileoffer/declineofferbranch/{offerId}/{branchId}", (HttpContext context, string offerId, string branchId) =>
                state.SignedIn(context, account => state.ChangeOffer(offerId, branchId, "Declined")));

            hub.MapGet("/Api/Survey/{workOrderNumber}", (HttpContext context, string workOrderNumber) =>
                state.SignedIn(context, account => state.Surveys.TryGetValue(workOrderNumber, out var survey) ? Json(survey) : Results.NotFound()));
            hub.MapPost("/Api/Survey/{workOrderNumber}", async (HttpContext context, string workOrderNumber) =>
            {
                var survey = await Body(context);
                return state.SignedIn(context, account =>
                {
                    if (state.WorkOrder(workOrderNumber) == null || survey == null)
                        return Results.NotFound();
                    state.Surveys[workOrderNumber] = survey;
                    return Json(new JsonObject { ["transactionLog"] = new JsonObject { ["id"] = state.NextTransactionId++ } });
                });
            });
            hub.MapPost("/Api/survey/getsurveylist", async (HttpContext context) =>
            {
                var numbers = (await Body(context))?.AsArray().Select(n => n?.ToString()).ToList() ?? new List<string>();
                return state.SignedIn(context, account => Json(new JsonArray(numbers.Where(state.Surveys.ContainsKey).Select(n => state.Surveys[n].DeepClone()).ToArray())));
            });

            hub.MapPost("/api/actions/checkin/{workOrderNumber}", async (HttpContext context, string workOrderNumber) =>
            {
                var body = await Body(context);
                return state.SignedIn(context, account => state.CheckInOut(account, workOrderNumber, body, true));
            });
            hub.MapPost("/api/actions/checkout/{workOrderNumber}", async (HttpContext context, string workOrderNumber) =>
            {
                var body = await Body(context);
                return state.SignedIn(context, account => state.CheckInOut(account, workOrderNumber, body, false));
            });

            hub.MapPost("/api/Image/x64", async (HttpContext context) =>
            {
                var body = await Body(context);
                return state.SignedIn(context, account => state.AddImage(body));
            });
            hub.MapGet("/api/image/file/{imageId}", (HttpContext context, string imageId) =>
                state.SignedIn(context, account =>
                {
                    // A plain number (a survey's "ImageId=N") finds the stored file of that name with any extension.
                    var name = state.Images.Keys.FirstOrDefault(k => k == imageId || Path.GetFileNameWithoutExtension(k) == imageId);
                    return name == null ? Results.NotFound() : Results.File(state.Images[name], ContentType(name));
                }));

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static IResult Json(JsonNode node)
        {
            return Results.Text(node?.ToJsonString() ?? "null", "application/json");
        }

        static string Text(JsonNode node, string key)
        {
            return node?[key]?.ToString();
        }

        static async Task<JsonNode> Body(HttpContext context)
        {
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }

        static string ContentType(string name)
        {
            return new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream";
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Great-circle distance in miles.</summary>
        static double Miles(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Radians(latitude2 - latitude1) / 2), 2)
                + Math.Cos(Radians(latitude1)) * Math.Cos(Radians(latitude2)) * Math.Pow(Math.Sin(Radians(longitude2 - longitude1) / 2), 2);
            return 3958.8 * 2 * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// Copies of the items whose position lies within radius miles of the asked position,
        /// nearest first; distanceKey, when given, receives each item's distance.
        /// </summary>
        static JsonArray Near(IEnumerable<JsonObject> items, string radius, string latitude, string longitude, string distanceKey)
        {
            double lat = Number(latitude), lng = Number(longitude), miles = Number(radius);
            var near = items
                .Select(item => (item, distance: Miles(lat, lng, (double)item["latitude"], (double)item["longitude"])))
                .Where(pair => pair.distance <= miles)
                .OrderBy(pair => pair.distance)
                .Select(pair =>
                {
                    var copy = pair.item.DeepClone();
                    if (distanceKey != null)
                        copy[distanceKey] = Math.Round(pair.distance, 2);
                    return copy;
                });
            return new JsonArray(near.ToArray());
        }

        class HubState
        {
            public Dictionary<string, JsonObject> Accounts = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string> Sessions = new Dictionary<string, string>();
            public JsonObject Settings;
            public List<JsonObject> WorkOrders;
            public List<JsonObject> Offers;
            public Dictionary<string, JsonNode> Surveys = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
            public int NextTransactionId;
            int NextImageNumber;

            readonly string dataDir;

            public HubState(string dataDir)
            {
                this.dataDir = dataDir;
                Load();
            }

            /// <summary>(Re)loads everything but the sessions from the seed files.</summary>
            public void Load()
            {
                JsonNode Read(string file) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, file)));
                foreach (JsonObject account in Read("accounts.json").AsArray())
                    Accounts[Text(account, "email")] = account;
                Settings = Read("settings.json").AsObject();
                WorkOrders = Read("workorders.json").AsArray().Select(n => n.AsObject()).ToList();
                Offers = Read("offers.json").AsArray().Select(n => n.AsObject()).ToList();
                foreach (var survey in Read("surveys.json").AsArray())
                    Surveys[Text(survey["details"], "workOrderNumber")] = survey;
                foreach (var image in Read("images.json").AsObject())
                    Images[image.Key] = Convert.FromBase64String(image.Value.ToString());
                NextTransactionId = WorkOrders.Max(w => (int?)w["transactionLog"]?["id"] ?? 0) + 1;
                NextImageNumber = Images.Keys.Select(k => int.TryParse(Path.GetFileNameWithoutExtension(k), out var n) ? n : 0).DefaultIfEmpty().Max() + 1;
            }

            public IResult Locked(Func<IResult> action)
            {
                lock (this)
                    return action();
            }

            /// <summary>Runs the action for the account of the request's session cookie; 401 without one.</summary>
            public IResult SignedIn(HttpContext context, Func<JsonObject, IResult> action)
            {
                lock (this)
                {
                    if (context.Request.Cookies.TryGetValue(SessionCookieName, out var token) && Sessions.TryGetValue(token, out var email))
                        return action(Accounts[email]);
                    return Results.Unauthorized();
                }
            }

            IResult NewSession(HttpContext context, string email)
            {
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                Sessions[token] = email;
                context.Response.Cookies.Append(SessionCookieName, token, new CookieOptions { Path = "/", HttpOnly = true, SameSite = SameSiteMode.Unspecified });
                return Results.Text("success");
            }

            public IResult Register(HttpContext context, IFormCollection query)
            {
                string email = query["Email"], password = query["Password"];
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                    return Results.Text("An email address and a password are required.");
                if (password != query["ConfirmPassword"])
                    return Results.Text("The passwords do not match.");
                if (Accounts.ContainsKey(email))
                    return Results.Text("An account with this email address already exists.");
                Accounts[email] = new JsonObject
                {
                    ["email"] = email,
                    ["password"] = password,
                    ["firstName"] = query["FirstName"].ToString(),
                    ["lastName"] = query["LastName"].ToString(),
                    ["affiliateId"] = query["AffiliateID"].ToString(),
                    ["claims"] = new JsonObject { ["canuseoffer"] = "True", ["canseealloffers"] = "False", ["canusesurvey"] = "True" }
                };
                return NewSession(context, email);
            }

            public IResult Login(HttpContext context, IFormCollection form)
            {
                string email = form["Email"];
                if (email == null || !Accounts.TryGetValue(email, out var account) || Text(account, "password") != form["Password"])
                    return Results.Text("The email address or password is incorrect.");
                return NewSession(context, Text(account, "email"));
            }

            public JsonObject WorkOrder(string workOrderNumber)
            {
                return WorkOrders.FirstOrDefault(w => Text(w, "workOrderNumber") == workOrderNumber);
            }

            public IResult ChangeOffer(string offerId, string branchId, string status)
            {
                var offer = Offers.FirstOrDefault(o => Text(o, "id") == offerId && (branchId == null || Text(o, "branchid") == branchId));
                if (offer == null)
                    return Results.Text($"Error: offer {offerId} was not found.");
                if (Text(offer, "status") != "Open")
                    return Results.Text($"Error: offer {offerId} has already been taken.");
                offer["status"] = status;
                return Results.Text($"Offer {offerId} {status.ToLowerInvariant()}.");
            }

            /// <summary>
            /// Check-in puts the order on site; check-out mirrors the phone: Completed and
            /// WaitingForQuote complete it, Incomplete reopens it. Either way the transaction log
            /// records the technician and the time.
            /// </summary>
            public IResult CheckInOut(JsonObject account, string workOrderNumber, JsonNode body, bool checkIn)
            {
                var order = WorkOrder(workOrderNumber);
                if (order == null || body == null)
                    return Results.NotFound();
                var timestampKey = checkIn ? "checkInTimestamp" : "checkOutTimestamp";
                var time = DateTime.TryParse(Text(body, timestampKey), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed) ? parsed : DateTime.UtcNow;
                var timestamp = time.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                if (checkIn)
                {
                    order["status"] = "OnSite";
                    order["numberOfTechnicians"] = (int?)body["numberOfTechnician"] ?? 0;
                }
                else
                {
                    var status = Text(body, "status");
                    if (status != "Completed" && status != "WaitingForQuote" && status != "Incomplete")
                        return Results.BadRequest($"Error: unknown status {status}.");
                    order["status"] = status == "Incomplete" ? "Open" : "Completed";
                    order["note"] = Text(body, "note");
                }
                order[timestampKey] = timestamp;
                var transactionLog = new JsonObject
                {
                    ["id"] = NextTransactionId++,
                    ["techName"] = $"{Text(account, "firstName")} {Text(account, "lastName")}".Trim(),
                    ["dateTimestamp"] = timestamp
                };
                order["transactionLog"] = transactionLog;
                return Json(new JsonObject { ["transactionLog"] = transactionLog.DeepClone() });
            }

            /// <summary>
            /// Stores an uploaded picture under a new plain file name. Gallery pictures (with
            /// workOrderRemoteId) join the order's before or after list; signatures and survey
            /// pictures (with workOrderId) are only stored.
            /// </summary>
            public IResult AddImage(JsonNode body)
            {
                var remoteId = (int?)body?["workOrderRemoteId"] ?? (int?)body?["workOrderId"];
                var order = WorkOrders.FirstOrDefault(w => (int)w["id"] == remoteId);
                if (order == null || Text(body, "base64Data") == null)
                    return Results.NotFound();
                var extension = Path.GetExtension(Text(body, "imageFileName") ?? Text(body, "fileName") ?? "").ToLowerInvariant();
                var imageId = $"{NextImageNumber++}{(extension == "" ? ".jpg" : extension)}";
                Images[imageId] = Convert.FromBase64String(Text(body, "base64Data"));
                if (body["workOrderRemoteId"] != null)
                    order[Text(body, "tag") == "before" ? "beforeImageUrl" : "afterImageUrl"].AsArray().Add("/api/image/file/" + imageId);
                return Json(new JsonObject { ["transactionLog"] = new JsonObject { ["imageId"] = imageId } });
            }
        }
    }
}
