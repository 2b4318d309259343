using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FieldTech.Dal;
using FieldTech.Tables;
using Newtonsoft.Json;

namespace FieldTech.Bll
{
    /// <summary>
    /// Settings kept as SettingTable rows; for one key the row of the highest scope wins.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The value of the highest scope, or default(T) when the key has no row.
        /// </summary>
        public static T GetKey<T>(string key)
        {
            var setting = Orm.FieldTech.Table<SettingTable>().Where(v => v.Key == key).OrderByDescending(v => v.Scope).FirstOrDefault();
            return (T)Convert.ChangeType(setting?.Value, typeof(T));
        }

        /// <summary>
        /// Stores each pair of the server's settings at Server scope.
        /// </summary>
        public static async Task DownloadAndSetGlobals()
        {
            var response = await new CfServicesHub().Settings();
            foreach (var setting in JsonConvert.DeserializeObject<Dictionary<string, string>>(response))
                Orm.FieldTech.InsertOrReplace(new SettingTable { Key = setting.Key, Value = setting.Value, Scope = SettingScope.Server });
        }
    }
}
