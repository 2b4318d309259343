/*
 * Wraps the calls a mobile field app makes to a remote HTTP service: account actions (register,
 * login, password reset, claims), reads of settings, work orders, offers and surveys, and a step
 * that replays queued sync rows. Every request goes through the shared client and the shared
 * UriBuilder: each method first calls SetPath to point the builder at its endpoint and, when it
 * sends a body, sets the content type header before sending. The Enqueue methods make no request;
 * they serialize a JSON body and store it as a sync-log row through WorkOrderDataStore, and
 * SendSyncLog later replays such a row, picking its handling from the row's SyncAction and reading
 * the body back through the JSON key properties. Account actions set IsActionBeforeLogin so that
 * GetUserClaims puts a fresh client in place before fetching claims, which are merged into
 * Globals.UserClaims and written to a claims file that LoadUserClaims reads back.
 */
#define TRACE

using FieldTech.Dal;
using FieldTech.Models;
using FieldTech.Tables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldTech.Bll
{
    public class CfServicesHub
    {
        /// <summary>
        /// Shared by every request this instance sends; GetUserClaims may dispose it and assign a
        /// new one, so code should read this field at each use rather than keep an earlier
        /// reference.
        /// </summary>
        public CookieAwareWebClient client;

        //Provide a static JsonKeys here to ensure programmatic consistently between DataStore & ServicesHub.
        //Having this static field wont' auto-produce the json string.
        private static string TagJsonKey
        {
            get
            {
                return "tag";
            }
        }

        /// <summary>
        /// The value matches the imageFileName property that the Enqueue methods serialize, so
        /// SendSyncLog can read that field back from a queued row.
        /// </summary>
        private static string ImageFileNameJsonKey
        {
            get
            {
                return "imageFileName";
            }
        }

        /// <summary>
        /// Matches the workOrderRemoteId property of the upload and gallery bodies; the
        /// survey-image download body capitalizes its field names, and its branch in SendSyncLog
        /// reads only the fullImageName field.
        /// </summary>
        private static string WorkOrderRemoteIdJsonKey
        {
            get
            {
                return "workOrderRemoteId";
            }
        }

        /// <summary>
        /// The key is "fullImageName", written by the signature, survey-image upload and
        /// survey-image download enqueues; its value is a full local path that SendSyncLog reads
        /// from or downloads to as it is.
        /// </summary>
        private static string FullImageJsonKey
        {
            get
            {
                return "fullImageName";
            }
        }

        private static string AdditionalDataJsonKey
        {
            get
            {
                return "additionalData";
            }
        }

        /// <summary>
        /// This key and the assetType key are read only by the survey-image upload branch, which
        /// appends their values to additionalData.
        /// </summary>
        private static string AssetIdJsonKey
        {
            get
            {
                return "assetId";
            }
        }

        private static string AssetTypeJsonKey
        {
            get
            {
                return "assetType";
            }
        }


        /// <summary>
        /// Prefix for every path SetPath builds; it is static, so changing it affects all
        /// instances.
        /// </summary>
        public static string RelUrlBase { get; set; } = "/cfserviceshub/v1.0";

        /// <summary>
        /// Name of the claims file inside Globals.DocumentDir, written by SaveUserClaims and read
        /// by LoadUserClaims.
        /// </summary>
        public static string ClaimFileName = "claims.txt";

        /// <summary>
        /// Joins fields whose values are already URL-encoded into an
        /// application/x-www-form-urlencoded body, as they are.
        /// </summary>
        private static string FormBody(NameValueCollection fields)
        {
            // Example: fields FirstName="Ann%20Lee" and RememberMe="true" give
            // "FirstName=Ann%20Lee&RememberMe=true"; no encoding happens here, so callers must
            // encode every value first.
            return string.Join("&", fields.AllKeys.Select(k => k + "=" + fields[k]));
        }

        private static bool IsPlainFileName(string name)
        {
            // Accepts only a bare name that is usable as a file name. Example: "img1.jpg" passes;
            // "", ".", "..", "../img1.jpg" (GetFileName returns "img1.jpg", which differs) and
            // names with invalid file-name characters fail.
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name == System.IO.Path.GetFileName(name)
                && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }

        public void SetPath(string newPath)
        {
            // Adds a slash only when the path lacks one. Example: "/Account/Login" and
            // "Account/Login" both give "/cfserviceshub/v1.0/Account/Login". Only the path
            // changes; any query already on the builder stays.
            string separator = newPath.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/";
            UriBuilder.Path = RelUrlBase + separator + newPath;
        }
        /// <summary>
        /// Built once from Globals.ServerAddress; requests on one instance share it, so each method
        /// sets the path right before reading Uri.
        /// </summary>
        public UriBuilder UriBuilder = new UriBuilder(Globals.ServerAddress);

        public CfServicesHub()
        {
            client = new CookieAwareWebClient();
        }

        ~CfServicesHub()
        {
            // Runs when the instance is collected and disposes whichever client the field holds
            // then, which after GetUserClaims is the replacement, because that method already
            // disposed the earlier one.
            if (client != null)
                client.Dispose();
        }


        /// <summary>
        /// Register new user.
        /// </summary>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="emailAddress"></param>
        /// <param name="password"></param>
        /// <param name="affiliateId"></param>
        /// <returns></returns>
        /// <exception cref="CfServicesException"></exception>
        /// <exception cref="Exception"></exception>
        public async Task<bool> Register(string firstName, string lastName, string emailAddress, string password, string affiliateId)
        {
            // Every caller-supplied value is URL-encoded here because FormBody joins values
            // unchanged; an unencoded '&' or '=' in a password would otherwise split it into extra
            // fields.
            var parameters = new NameValueCollection();
            parameters.Add("FirstName", System.Net.WebUtility.UrlEncode(firstName));
            parameters.Add("LastName", System.Net.WebUtility.UrlEncode(lastName));
            parameters.Add("AffiliateID", System.Net.WebUtility.UrlEncode(affiliateId));
            parameters.Add("Email", System.Net.WebUtility.UrlEncode(emailAddress));
            parameters.Add("Password", System.Net.WebUtility.UrlEncode(password));
            parameters.Add("RememberMe", "true");
            parameters.Add("ConfirmPassword", System.Net.WebUtility.UrlEncode(password));
            parameters.Add("ReturnStringInsteadOfView", "true");

            // Makes the GetUserClaims call below replace the client before the introspect request.
            client.IsActionBeforeLogin = true;
            SetPath("/Account/Register");
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

            bool Result = false;
            try
            {
                // The reply is compared as plain text; only the exact string "success" counts as a
                // successful registration.
                string response = await client.UploadStringTaskAsync(UriBuilder.Uri, FormBody(parameters));

                App.Debug($"Register response: {response}");

                if (response == "success")
                {
                    // The cookies are saved while client still refers to the instance that
                    // received this response; GetUserClaims below may replace it.
                    WriteLoginCookieEncrypted();
                    File.WriteAllText(System.IO.Path.Combine(Globals.DocumentDir, "loginEmail.txt"), emailAddress);

                    // GetUserClaims also merges and saves the claims before returning them.
                    var userClaims = await GetUserClaims();
                    SaveUserClaims(userClaims);

                    Result = true;
                }
                else
                {
                    // Any other reply becomes a CfServicesException built from the reply text, so
                    // a failed registration reaches the caller as an exception, not as false.
                    throw new CfServicesException(response);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return Result;
        }

        /// <summary>
        /// Saves current login cookies to file.
        /// </summary>
        private void WriteLoginCookieEncrypted()
        {
            // File.Create truncates an existing loginCookie.txt, so each save replaces the
            // previous cookie text.
            using (FileStream fs = File.Create(System.IO.Path.Combine(Globals.DocumentDir, "loginCookie.txt")))
            {
                // RijndaelManaged keeps its default settings (CBC mode, PKCS7 padding), so the
                // file can be read back only with the same key, vector and settings.
                RijndaelManaged RMCrypto = new RijndaelManaged();
                var key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
                var vector = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");
                using (CryptoStream cs = new CryptoStream(fs, RMCrypto.CreateEncryptor(key, vector), CryptoStreamMode.Write))
                using (StreamWriter sw = new StreamWriter(cs))
                {
                    // GetCookieHeader returns only the cookies that apply to the current URI, at
                    // this point the account path just posted to, joined in "name=value;
                    // name2=value2" form.
                    sw.Write(client.CookieContainer.GetCookieHeader(UriBuilder.Uri));
                    // Closing the writer flushes its text into the CryptoStream and closes it,
                    // which writes the final padded block before the file stream closes.
                    sw.Close();
                    cs.Close();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// From cf services hub "mobile service"
        /// 
        /// Login to the cfserviceshub mobile rest service [user]/[password]
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> Login(string username, string password)
        {
            var parameters = new NameValueCollection();
            // Values are URL-encoded for the same reason as in Register, since FormBody joins them
            // unchanged.
            parameters.Add("Email", System.Net.WebUtility.UrlEncode(username));
            parameters.Add("Password", System.Net.WebUtility.UrlEncode(password));
            parameters.Add("RememberMe", "true");
            parameters.Add("ReturnStringInsteadOfView", "true");

            client.IsActionBeforeLogin = true;
            SetPath("/Account/Login");
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

            // Network and HTTP errors surface as exceptions from UploadStringTaskAsync and are not
            // caught here.
            string response = await client.UploadStringTaskAsync(UriBuilder.Uri, FormBody(parameters));

            switch (response)
            {
                case "success":
                    {
                        // The cookie is written before GetUserClaims can replace the client; the
                        // claims call is awaited so Globals.UserClaims is filled before true is
                        // returned, and its returned dictionary is not needed because
                        // GetUserClaims saves it itself.
                        WriteLoginCookieEncrypted();
                        File.WriteAllText(System.IO.Path.Combine(Globals.DocumentDir, "loginEmail.txt"), username);

                        await GetUserClaims();
                        return true;
                    }
                default:
                    {
                        // Any reply other than "success" becomes a CfServicesException carrying
                        // the reply text.
                        throw new CfServicesException(response);
                    }
            }
        }


        /// <summary>
        /// Overwrites the claims file with these claims but merges them into Globals.UserClaims: a
        /// shared key takes the new value, a new key is added, and a key only in the globals stays.
        /// Example: globals {role:a, x:1} and claims {role:b} give globals {role:b, x:1}, while the
        /// file holds only {"role":"b"}.
        /// </summary>
        private void SaveUserClaims(Dictionary<string, string> claims)
        {
            // Serialize
            string serializedJsonObject = JsonConvert.SerializeObject(claims);
            File.WriteAllText(System.IO.Path.Combine(Globals.DocumentDir, ClaimFileName), serializedJsonObject);

            foreach (var item in claims)
            {
                if (Globals.UserClaims.ContainsKey(item.Key))
                {
                    Globals.UserClaims[item.Key] = item.Value;
                }
                else
                {
                    Globals.UserClaims.Add(item.Key, item.Value);
                }
            }
        }
        /// <summary>
        /// Reads back what SaveUserClaims wrote and merges it into Globals.UserClaims by the same
        /// rule; File.ReadAllText throws if the file is absent, as before any login or registration
        /// on the device.
        /// </summary>
        public static void LoadUserClaims()
        {
            // deserialize
            var claimsJson = File.ReadAllText(System.IO.Path.Combine(Globals.DocumentDir, ClaimFileName));
            var claims = JsonConvert.DeserializeObject<Dictionary<string, string>>(claimsJson);

            foreach (var item in claims)
            {
                if (Globals.UserClaims.ContainsKey(item.Key))
                {
                    Globals.UserClaims[item.Key] = item.Value;
                }
                else
                {
                    Globals.UserClaims.Add(item.Key, item.Value);
                }
            }
        }


        /// <summary>
        /// Posts an empty body to the introspect endpoint and expects a JSON object with string
        /// values; a nested object or array in the reply makes the deserialization throw.
        /// </summary>
        public async Task<Dictionary<string, string>> GetUserClaims()
        {
            // Register, Login and ResetPassword set this flag. The client is then replaced before
            // the introspect call so that the query string and headers from the account action are
            // dropped.
            if (client.IsActionBeforeLogin)
            {
                client?.Dispose();
                client = new CookieAwareWebClient();
            }

            SetPath("/Account/introspect");
            // Removes query parameters still on the client, such as the one ResetPassword adds, so
            // they are not sent to the introspect endpoint.
            client?.QueryString.Clear();

            var response = await client.UploadStringTaskAsync(UriBuilder.Uri, string.Empty);

            var claims = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);

            // The claims are stored here, so callers such as Login need not save the returned
            // dictionary.
            SaveUserClaims(claims);

            return claims;
        }


        /// <summary>
        /// Replays one queued row: SetPath targets its RelUrl and its SyncAction string picks the
        /// branch. It returns false when a GET or POST reply lacks a non-zero transaction id, a
        /// gallery file name fails IsPlainFileName, a survey upload fails, or the action matches no
        /// branch. Network errors outside those try blocks and unreadable row data propagate as
        /// exceptions.
        /// </summary>
        public async Task<bool> SendSyncLog(SyncLogTable sl)
        {
            SetPath(sl.RelUrl);

            App.Debug($"{UriBuilder.Uri} - {sl.SyncData}");

            if (sl.SyncAction == SyncAction.GET.ToString())
            {
                // The download sits outside the try, so a network error propagates; only parsing
                // of the reply is guarded.
                var response = await client.DownloadStringTaskAsync(UriBuilder.Uri);

                try
                {
                    var resObj = JObject.Parse(response);
                    // Example: a reply of {"transactionLog":{"id":"42"}} returns true; an id of 0,
                    // a missing transactionLog or a reply that is not a JSON object falls through
                    // to the final return false.
                    var transactionLogID = int.Parse(resObj["transactionLog"]["id"].ToString());

                    if (transactionLogID != 0)
                        return true;
                }
                catch { }
            }
            else if (sl.SyncAction == SyncAction.POST.ToString())
            {
                // For POST, sl.SyncData has all the information in the POST body. 
                // sl.SyncData itself is the POST body.
                client.Headers[HttpRequestHeader.ContentType] = sl.ContentType;

                // The row's stored content type is used because each POST row carries its own, set
                // when it was enqueued.
                var response = await client.UploadStringTaskAsync(UriBuilder.Uri, sl.SyncData);

                try
                {
                    var resObj = JObject.Parse(response);
                    // Same check as the GET branch: only a non-zero transactionLog id returns
                    // true.
                    var transactionLogID = int.Parse(resObj["transactionLog"]["id"].ToString());

                    if (transactionLogID != 0)
                        return true;
                }
                catch { }
            }
            else if (sl.SyncAction == SyncAction.GALLERY_PAGE_IMAGE_UPLOAD.ToString())
            {
                // Row data from EnqueueImageUpload; a missing key or malformed JSON throws here.
                var jObj = JObject.Parse(sl.SyncData);
                WorkOrderDataStore wods = new WorkOrderDataStore();

                var imageFilename = jObj[ImageFileNameJsonKey].Value<string>();

                // Assemble POST body.
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The remote id is parsed from its string form, so a missing key or non-numeric
                // value throws before any request.
                var woRemoteId = int.Parse(jObj[WorkOrderRemoteIdJsonKey].Value<string>());

                // The local new-image file is read and Base64-encoded into the body before the
                // request, so a missing image throws and nothing is uploaded.
                string body_str = JsonConvert.SerializeObject(new
                {
                    workOrderRemoteId = woRemoteId,
                    imageFileName = imageFilename,
                    base64Data = Convert.ToBase64String(File.ReadAllBytes(GalPage.NewImageFilename(woRemoteId, imageFilename))),
                    tag = jObj[TagJsonKey].Value<string>()
                });

                var response = await client.UploadStringTaskAsync(UriBuilder.Uri, body_str);

                bool regionTaken = false;
                try
                {
                    JObject resObj = JObject.Parse(response);
                    // The server's imageId becomes both the new list entry in the database and the
                    // new local file name.
                    string remoteImageID = resObj["transactionLog"]["imageId"].ToString();

                    // Given the imageId that upload reply gave, we wait to lock and update our db and file system.
                    Orm.FieldTechCriticalRegion.Wait();
                    regionTaken = true;

                    // Both names are checked before they are passed to the GalPage path helpers
                    // for the file moves below; returning here still runs the finally block, which
                    // releases the region.
                    if (!IsPlainFileName(remoteImageID) || !IsPlainFileName(imageFilename))
                        return false;

                    WorkOrderTable wo_rec = wods.SelectByRemoteId(woRemoteId);

                    // Update the workorder with the additional imageURL.
                    if (jObj[TagJsonKey].Value<string>() == "before")
                    {
                        // The column holds a JSON array of image ids; the new id is appended and
                        // the whole array written back. Example: ["a1"] with id "b2" becomes
                        // ["a1","b2"]. Any tag other than exactly "before" goes to AfterImageUrl.
                        List<string> url_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(wo_rec.BeforeImageUrl);
                        url_list.Add(remoteImageID);

                        wods.Update(wo_rec, new
                        {
                            BeforeImageUrl = JsonConvert.SerializeObject(url_list)
                        });
                    }
                    else
                    {
                        List<string> url_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(wo_rec.AfterImageUrl);
                        url_list.Add(remoteImageID);

                        wods.Update(wo_rec, new
                        {
                            AfterImageUrl = JsonConvert.SerializeObject(url_list)
                        });
                    }

                    //You uplaoded a fake image id/thumbnail. We need to reset the name on the phone.
                    //The downloaded image could have already completed but we just didn't get the transaction log update.
                    if (File.Exists(GalPage.ThumbnailImageFilename(woRemoteId, imageFilename)))
                    {
                        // The third argument lets the move overwrite a thumbnail that already has
                        // the remote name.
                        File.Move(GalPage.ThumbnailImageFilename(woRemoteId, imageFilename), GalPage.ThumbnailImageFilename(woRemoteId, remoteImageID), true);
                    }

                    //You uploaded a fake image id. Set the new image filename to what the web made.
                    File.Move(GalPage.NewImageFilename(woRemoteId, imageFilename), GalPage.DownloadedImageFilename(woRemoteId, remoteImageID));
                }
                finally
                {
                    // The region is entered only after the reply parses, so a parse failure
                    // reaches this block without holding it and must not release a slot that
                    // another caller holds.
                    if (regionTaken)
                        Orm.FieldTechCriticalRegion.Release();
                }

                // Reached only after the database update and file moves succeed and the region has
                // been released.
                MessagingCenter.Send(this, "RefreshGalleryPage");
                return true;
            }
            else if (sl.SyncAction == SyncAction.GALLERY_PAGE_IMAGE_DOWNLOAD.ToString())
            {
                // Row data from EnqueueImageDownload; UriBuilder already holds the image's
                // relative URL as set from the row.
                var jObj = JObject.Parse(sl.SyncData);
                var imageFilename = jObj[ImageFileNameJsonKey].ToString();
                var woRemoteId = int.Parse(jObj[WorkOrderRemoteIdJsonKey].Value<string>());

                // Checked before downloading because the name becomes part of both the download
                // target and the queue file path deleted below.
                if (!IsPlainFileName(imageFilename))
                    return false;

                await client.DownloadFileTaskAsync(UriBuilder.Uri, GalPage.DownloadedImageFilename(woRemoteId, imageFilename));

                // Report the image is sync'ed with a message. Delete it from the queue now that it is done.
                File.Delete(System.IO.Path.Combine(GalPage.ImagesDlQueueDirectory(woRemoteId), imageFilename));
                MessagingCenter.Send(this, "RefreshGalleryPage");

                return true;
            }
            else if (sl.SyncAction == SyncAction.SURVEYIMAGE_DOWNLOAD.ToString())
            {
                // The fullImageName value is a full local path and is used as the download target
                // unchanged.
                var jObj = JObject.Parse(sl.SyncData);
                var fullImageName = jObj[FullImageJsonKey].ToString();

                await client.DownloadFileTaskAsync(UriBuilder.Uri, fullImageName);
                return true;
            }
            else if (sl.SyncAction == SyncAction.SIGNATURE_UPLOAD.ToString() || (sl.SyncAction == SyncAction.SURVEYIMAGE_UPLOAD.ToString()))
            {
                var jObj = JObject.Parse(sl.SyncData);
                // The file name may be absent here (null is passed on as fileName); the image
                // itself is read from the fullImageName path.
                var imageFilename = jObj[ImageFileNameJsonKey]?.Value<string>();

                // Assemble POST body.
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var woRemoteId = int.Parse(jObj[WorkOrderRemoteIdJsonKey].Value<string>());

                // A signature sends additionalData unchanged; a survey image joins additionalData,
                // assetId and assetType with the validator separator. Example: "Photo1", "A7" and
                // "Pole" with separator S give "Photo1SA7SPole"; a missing value adds an empty
                // piece between separators.
                var additionalData=(sl.SyncAction == SyncAction.SIGNATURE_UPLOAD.ToString())? jObj[AdditionalDataJsonKey]?.Value<string>(): $"{jObj[AdditionalDataJsonKey]?.Value<string>()}{MILEFEN.Survey.Common.CommonStatic.ValidatorMultiValueSeparator}{jObj[AssetIdJsonKey]?.Value<string>()}{MILEFEN.Survey.Common.CommonStatic.ValidatorMultiValueSeparator}{jObj[AssetTypeJsonKey]?.Value<string>()}";

                // wrapping in image module and serializing to json object
                Models.ImageBase64ViewModel requestObj = new ImageBase64ViewModel
                {
                    workOrderId = woRemoteId,
                    fileName =  imageFilename,
                    base64Data = Convert.ToBase64String(File.ReadAllBytes(jObj[FullImageJsonKey].Value<string>())),
                    tag = jObj[TagJsonKey].Value<string>(),
                    additionalData = additionalData
                };

                string body_str = JsonConvert.SerializeObject(requestObj);

                // The reply is not inspected; any request that completes counts as success.
                await client.UploadStringTaskAsync(UriBuilder.Uri, body_str);

                return true;
            }
            else if (sl.SyncAction == SyncAction.SURVEY_UPLOAD.ToString())
            {
                var jObj = JObject.Parse(sl.SyncData);
                // For a survey row the imageFileName field holds the survey file path stored by
                // EnqueueSurvey, and the file's text is posted unchanged as the body.
                var imageFilename = jObj[ImageFileNameJsonKey]?.Value<string>();

                client.Headers[HttpRequestHeader.ContentType] = "application/json";

                // Any failure here, including a missing file or an HTTP error, is swallowed and
                // the method falls through to return false instead of throwing.
                try
                {
                    string readText = File.ReadAllText(imageFilename);

                    await client.UploadStringTaskAsync(UriBuilder.Uri, readText);
                    // Both file times are set to the moment of a successful upload, so the last
                    // write time records when the survey was last sent.
                    var lastTouchedDateTime = DateTime.Now;

                    File.SetLastAccessTime(imageFilename, lastTouchedDateTime);
                    File.SetLastWriteTime(imageFilename, lastTouchedDateTime);

                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }


		/// <summary>
		/// Returns the raw reply text; parsing is left to the caller.
		/// </summary>
		public async Task<string> Settings()
		{
			SetPath("/Api/Settings");

			return await client.DownloadStringTaskAsync(UriBuilder.Uri);
		}


		/// <summary>
		/// Reads the emailAddress entry of Globals.AccountBucket for the body and returns the raw
		/// reply text.
		/// </summary>
		public async Task<string> AccountInformation()
		{
			SetPath("/Account/GetAccountInformation");
			var accountAction = new
			{
				email = Globals.AccountBucket["emailAddress"]
			};
			var serializedJson = Newtonsoft.Json.JsonConvert.SerializeObject(accountAction);

			client.Headers[HttpRequestHeader.ContentType] = "application/json";
			return await client.UploadStringTaskAsync(UriBuilder.Uri, serializedJson);
		}

        /// <summary>
        /// Same request shape as the overload above, adding the new first and last names for the
        /// update endpoint.
        /// </summary>
        public async Task<string> AccountInformation(string firstName, string lastName)
        {
			SetPath("/Account/UpdateAccountInformation");
			var updateUser = new
			{
				firstName = firstName,
				lastName = lastName,
				email = Globals.AccountBucket["emailAddress"]
			};
			var serializedJson = Newtonsoft.Json.JsonConvert.SerializeObject(updateUser);

			client.Headers[HttpRequestHeader.ContentType] = "application/json";
			return await client.UploadStringTaskAsync(UriBuilder.Uri, serializedJson);
		}


        /// <summary>
        /// From cf services hub "mobile service"
        ///
        /// Return the users work orders.
        /// </summary>
        /// <returns></returns>
        public async Task<List<WorkOrderDTO>> WorkOrders(Location searchPosition)
        {
            // Of all Radius settings, the one with the highest Scope wins; with none stored the
            // radius is "15". Example: rows with Scope 0 value "10" and Scope 2 value "25" give
            // "25".
            var l_WoSearchRadius = Orm.FieldTech.Table<SettingTable>().Where(v => v.Key == "Radius").OrderByDescending(v => v.Scope).FirstOrDefault();
            var l_SearchRadiusStr = l_WoSearchRadius?.Value ?? "15";

            // Latitude and longitude are written with the invariant culture's decimal point.
            SetPath(FormattableString.Invariant($"/Api/WorkOrder/{l_SearchRadiusStr}/{searchPosition.Latitude}/{searchPosition.Longitude}"));
            var response = await client.DownloadStringTaskAsync(UriBuilder.Uri);
            // A reply that is not a JSON array of work orders makes the deserialization throw.
            return JsonConvert.DeserializeObject<List<WorkOrderDTO>>(response);
        }


        /// <summary>
        /// Gets the available offers for provider's vendor
        /// 
        /// </summary>
        /// <returns></returns>
        public async Task<List<OfferModel>> Offers(Location searchPosition)
        {
            // Radius chosen by the same rule as in WorkOrders, default "15"; the coordinates are
            // also written with the invariant culture.
            var l_WoSearchRadius = Orm.FieldTech.Table<SettingTable>().Where(v => v.Key == "Radius").OrderByDescending(v => v.Scope).FirstOrDefault();
            var l_SearchRadiusStr = l_WoSearchRadius?.Value ?? "15";

            SetPath(FormattableString.Invariant($"/Api/mobileoffer/getoffers/{l_SearchRadiusStr}/{searchPosition.Latitude}/{searchPosition.Longitude}"));
            var response = await client.DownloadStringTaskAsync(UriBuilder.Uri);
            return JsonConvert.DeserializeObject<List<OfferModel>>(response);
        }

        /// <summary>
        /// Accepts the offer.
        /// </summary>
        /// <param name="offerId"></param>
        /// <param name="offerNote"></param>
        /// <returns></returns>
        public async Task<string> AcceptOffer(string offerId, string offerNote, string branchId = null)
        {
            // A null, empty or whitespace branch id selects the plain accept path; otherwise the
            // branch id follows the offer id as a further path segment. Neither id is URL-encoded.
            if (String.IsNullOrWhiteSpace(branchId))
            {
                SetPath("/Api/mobileoffer/acceptoffer/" + offerId);
            }
            else
            {
                SetPath("/Api/mobileoffer/acceptofferbranch/" + offerId + "/" + branchId);
            }

            // The note is the only body field; a null note is serialized as JSON null.
            var bodyObj = new
            {
                offerNote = offerNote
            };

            string body_str = JsonConvert.SerializeObject(bodyObj);

            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return await client.UploadStringTaskAsync(UriBuilder.Uri, body_str);
        }

        public async Task<string> DeclineOffer(string offerId, string offerNote, string branchId = null)
        {
            // Chooses between the plain and branch decline paths by the same rule as AcceptOffer.
            if (String.IsNullOrWhiteSpace(branchId))
            {
                SetPath("/Api/mobileoffer/declineoffer/" + offerId);
            }
            else
            {
                SetPath("/Api/mobileoffer/declineofferbranch/" + offerId + "/" + branchId);
            }

            var bodyObj = new
            {
                offerNote = offerNote
            };

            string body_str = JsonConvert.SerializeObject(bodyObj);

            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return await client.UploadStringTaskAsync(UriBuilder.Uri, body_str);
        }


        public async Task<string> GetSurvey(string workOrderId)
        {
            // The id is appended without URL encoding and the raw reply is returned.
            SetPath("/Api/Survey/" + workOrderId);
            return await client.DownloadStringTaskAsync(UriBuilder.Uri);
        }


        /// <summary>
        /// Send a list of WorkOrderId's to get a JSON survey per work order
        /// </summary>
        /// <param name="workOrderIdList">List that only condains WorkOrderRemoteIds</param>
        /// <returns></returns>
        public async Task<string> GetSurveys(List<string> workOrderIdList)
        {
            // A null or empty list returns an empty string without any request.
            if (workOrderIdList == null || workOrderIdList?.Count == 0)
                return string.Empty;

            client.Headers[HttpRequestHeader.ContentType] = "application/json";

            SetPath("/Api/survey/getsurveylist");

            // Turn List<string> into a JSON payload
            string workOrderJsonBodyStr = JsonConvert.SerializeObject(workOrderIdList);

            var survey = string.Empty;
            try
            {
                // The ids are sent as a JSON array, e.g. ["101","102"]; a WebException gives an
                // empty string, the same as empty input, while other exceptions propagate.
                survey = await client.UploadStringTaskAsync(UriBuilder.Uri, workOrderJsonBodyStr);
            }
            catch (WebException)
            {
                return string.Empty;
            }
            return survey;
        }


        public async Task<bool> ResetPassword(string emailAddress)
        {
            var parameters = new NameValueCollection();
            parameters.Add("ReturnStringInsteadOfView", "true");

            client.IsActionBeforeLogin = true;
            SetPath("/Account/ForgotPassword");
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            // The flag goes in the query string because the body is JSON; GetUserClaims later
            // clears it.
            client.QueryString = parameters;

            var obj = new
            {
                email = emailAddress
            };

            string body_Str = JsonConvert.SerializeObject(obj);

            var response = await client.UploadStringTaskAsync(UriBuilder.Uri, body_Str);

            // Any reply other than the exact string "success" gives false rather than an
            // exception, unlike Login and Register.
            if (response == "success")
                return true;

            return false;
        }


        /// <summary>
        /// Enqueue a check in with geo to the cfservices hub.
        /// </summary>
        /// <param name="workOrderRecord">WorkOrderTable object that holds work order number.</param>
        /// <returns></returns>
        public async Task EnqueueCheckIn(WorkOrderTable workOrderRecord)
        {
            GpsService gps = new GpsService();
            // The position is taken now, so the queued body records where the check-in happened,
            // not where the later upload runs.
            var position = await gps.GetCurrentPositionForCheckInCheckOut();

            // The work order number is encoded as one path segment, e.g. "WO 12/3" becomes
            // "WO+12%2F3".
            var relativeUrl = "/api/actions/checkin/" + System.Net.WebUtility.UrlEncode(workOrderRecord.WorkOrderNumber);
            // The "u" format writes a sortable text ending in Z without first converting the time
            // to UTC.
            var bodyObj = new
            {
                lat = position.Latitude,
                lng = position.Longitude,
                checkInTimestamp = workOrderRecord.CheckInTimestamp.ToString("u"),
                numberOfTechnician = workOrderRecord.NumberOfTechnicians,
                emailAddress = Globals.AccountBucket["emailAddress"]
            };

            string body_Str = JsonConvert.SerializeObject(bodyObj);

            WorkOrderDataStore wods = new WorkOrderDataStore();
            // Nothing is sent here; SendSyncLog later posts this body through its POST branch with
            // the stored URL and content type.
            wods.InsertSyncLog(workOrderRecord, relativeUrl, SyncAction.POST.ToString(), body_Str, "application/json");
        }

        /// <summary>
        /// Enqueue a check out with geo to the cfservices hub.
        /// </summary>
        /// <param name="workOrderRecord">WorkOrderTable object that holds work order number</param>
        /// <param name="status"></param>
        /// <returns></returns>
        public async Task EnqueueCheckOut(WorkOrderTable workOrderRecord, string status)
        {
            GpsService gps = new GpsService();
            // As with check-in, the position is captured at enqueue time.
            var position = await gps.GetCurrentPositionForCheckInCheckOut();

            var relativeUrl = "/api/actions/checkout/" + System.Net.WebUtility.UrlEncode(workOrderRecord.WorkOrderNumber);
            var bodyObj = new
            {
                lat = position.Latitude,
                lng = position.Longitude,
                checkOutTimestamp = workOrderRecord.CheckOutTimestamp.ToString("u"),
                status = status,
                note = workOrderRecord.Note,
                emailAddress = Globals.AccountBucket["emailAddress"]
            };

            string body_str = JsonConvert.SerializeObject(bodyObj);
            WorkOrderDataStore wods = new WorkOrderDataStore();

            // Queued as a POST row like the check-in; SendSyncLog treats it as sent only when the
            // reply carries a non-zero transaction id.
            wods.InsertSyncLog(workOrderRecord, relativeUrl, SyncAction.POST.ToString(), body_str, "application/json");
        }


        /// <summary>
        /// Enqueue an image for download from cfserviceshub to "the folder" the option has.
        /// </summary>
        /// <param name="workOrderRecord">WorkOrderRecord object that holds WorkOrderRemoteId</param>
        /// <param name="imageRelativeUrl">ImageRelativeUrl from WorkOrderRows column</param>
        /// <param name="imageFileName">Image file name from WorkOrderRows column</param>
        /// <returns></returns>
        public void EnqueueImageDownload(WorkOrderTable workOrderRecord, string imageRelativeUrl, string imageFileName)
        {
            // The body carries the work order remote id and the image file name that the download
            // branch of SendSyncLog reads back.
            var bodyObj = new
            {
                workOrderId = workOrderRecord.WorkOrderId,
                imageRelativeUrl = imageRelativeUrl,
                workOrderRemoteId = workOrderRecord.WorkOrderRemoteId,
                imageFileName = imageFileName
            };

            string body_str = JsonConvert.SerializeObject(bodyObj);

            WorkOrderDataStore wods = new WorkOrderDataStore();
            // The image's relative URL is stored as the row's URL, so the later download fetches
            // from it.
            wods.InsertSyncLog(workOrderRecord, imageRelativeUrl, SyncAction.GALLERY_PAGE_IMAGE_DOWNLOAD.ToString(), body_str, "application/json");
        }

        /// <summary>
        /// Enqueue an image to be uploaded to cfserviceshub.
        /// </summary>
        /// <param name="workOrderRecord">WorkOrderRecord object that holds Work Order number, remote Id.</param>
        /// <param name="imageFileName">Image filename which should be saved in queue folder.</param>
        /// <param name="tag">A tag tht identifies uploaded image belongs to.</param>
        /// <returns></returns>
        public void EnqueueImageUpload(WorkOrderTable workOrderRecord, string imageFileName, string tag)
        {
            // The image file name is the local name of the new image; the upload branch later
            // renames the file to the id the server returns.
            var bodyObj = new
            {
                workOrderId = workOrderRecord.WorkOrderId,
                workOrderRemoteId = workOrderRecord.WorkOrderRemoteId,
                imageFileName = imageFileName,
                tag = tag
            };

            string body_str = JsonConvert.SerializeObject(bodyObj);

            WorkOrderDataStore wods = new WorkOrderDataStore();
            // All image uploads share this endpoint; the SyncAction, not the URL, selects the
            // gallery branch in SendSyncLog.
            wods.InsertSyncLog(workOrderRecord, "/api/Image/x64", SyncAction.GALLERY_PAGE_IMAGE_UPLOAD.ToString(), body_str, "application/json");
        }


        public void EnqueueSignatureUpload(string WorkOrderNumber, string imageFileName, string name, string fullImageName)
        {
            WorkOrderDataStore wods = new WorkOrderDataStore();

            // A blank work order number returns without queuing anything.
            if (string.IsNullOrWhiteSpace(WorkOrderNumber))
                return;

            // The work order is looked up by its number to get the local and remote ids for the
            // body.
            WorkOrderTable woTable = wods.WorkOrderRecordByWorkOrderNumber(WorkOrderNumber);

            // The tag is fixed to "signature" and the signer's name travels as additionalData,
            // which the signature branch sends unchanged.
            var bodyObj = new
            {
                workOrderId = woTable.WorkOrderId,
                workOrderRemoteId = woTable.WorkOrderRemoteId,
                imageFileName = imageFileName,
                tag = "signature",
                fullImageName = fullImageName,
                additionalData = name
            };

            string bodyStr = JsonConvert.SerializeObject(bodyObj);

            wods.InsertSyncLog(woTable, "/api/Image/x64", SyncAction.SIGNATURE_UPLOAD.ToString(), bodyStr, "application/json");
        }

        public void EnqueueSurveyImageUpload(string WorkOrderNumber, string imageFileName, string propertyName, string fullImageName, string assetId, string assetType)
        {
            WorkOrderDataStore wods = new WorkOrderDataStore();

            // A blank work order number returns without queuing anything.
            if (string.IsNullOrWhiteSpace(WorkOrderNumber))
                return;

            WorkOrderTable woTable = wods.WorkOrderRecordByWorkOrderNumber(WorkOrderNumber);

            // The asset id and type ride along so the upload branch can append them to
            // additionalData with the validator separator.
            var bodyObj = new
            {
                workOrderId = woTable.WorkOrderId,
                workOrderRemoteId = woTable.WorkOrderRemoteId,
                imageFileName = imageFileName,
                tag = "SurveyImage",
                fullImageName = fullImageName,
                additionalData = propertyName,
                assetId = assetId,
                assetType = assetType
            };

            string bodyStr = JsonConvert.SerializeObject(bodyObj);

            wods.InsertSyncLog(woTable, "/api/Image/x64", SyncAction.SURVEYIMAGE_UPLOAD.ToString(), bodyStr, "application/json");
        }

        public void EnqueueSurveyImageDownload(string WorkOrderNumber, string imageRelativeUrl, string fullImagePath)
        {
            WorkOrderDataStore wods = new WorkOrderDataStore();

            // A blank work order number returns without queuing anything.
            if (string.IsNullOrWhiteSpace(WorkOrderNumber))
                return;

            WorkOrderTable woTable = wods.WorkOrderRecordByWorkOrderNumber(WorkOrderNumber);

            // Only fullImageName is read back by the survey-image download branch, which saves the
            // download to that path.
            var bodyObj = new
            {
                WorkOrderId = woTable.WorkOrderId,
                WorkOrderRemoteId = woTable.WorkOrderRemoteId,
                ImageType = "SurveyImage",
                fullImageName = fullImagePath
            };

            string body_str = JsonConvert.SerializeObject(bodyObj);

            // The given relative URL becomes the row's URL, so the later download fetches from it.
            wods.InsertSyncLog(woTable, imageRelativeUrl, SyncAction.SURVEYIMAGE_DOWNLOAD.ToString(), body_str, "application/json");
        }

        public void EnqueueSurvey(string WorkOrderNumber, string surveyFileName)
        {
            WorkOrderDataStore wods = new WorkOrderDataStore();

            // A blank work order number returns without queuing anything.
            if (string.IsNullOrWhiteSpace(WorkOrderNumber))
                return;

            WorkOrderTable woTable = wods.WorkOrderRecordByWorkOrderNumber(WorkOrderNumber);

            // Object in C#
            var bodyObj = new
            {
                workOrderId = woTable.WorkOrderId,
                workOrderRemoteId = woTable.WorkOrderRemoteId,
                imageFileName = surveyFileName,
                tag = "Survey"
            };

            // Serialize to JSON 
            string bodyStr = JsonConvert.SerializeObject(bodyObj);

            // The survey path is stored under imageFileName, which the survey upload branch reads
            // as the file to post; the work order number is appended to the URL without encoding.
            wods.InsertSyncLog(woTable, "/api/Survey/" + WorkOrderNumber, SyncAction.SURVEY_UPLOAD.ToString(), bodyStr, "application/json");
        }
	}
}
