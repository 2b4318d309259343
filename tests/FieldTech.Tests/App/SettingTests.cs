/*
 * Checks setting storage in a fresh temporary database: InsertOrReplace replaces a row only when
 * both the key and the scope match, and a lookup by key returns the value from the winning scope.
 */
using System.IO;
using System.Linq;
using FieldTech.Bll;
using FieldTech.Dal;
using FieldTech.Tables;
using Xunit;

namespace FieldTech.Tests.App
{
    [Collection("Globals")]
    public class SettingTests
    {
        [Fact]
        public void TheHighestScopeWinsAndInsertOrReplaceReplacesOnlyTheSameKeyAndScope()
        {
            Globals.DocumentDir = Directory.CreateTempSubdirectory().FullName;
            Orm.Initialize();
            Orm.FieldTech.InsertOrReplace(new SettingTable { Scope = SettingScope.User, Key = "Radius", Value = "20" });
            Orm.FieldTech.InsertOrReplace(new SettingTable { Scope = SettingScope.Server, Key = "Radius", Value = "15" });
            Orm.FieldTech.InsertOrReplace(new SettingTable { Scope = SettingScope.Server, Key = "SupportNumber", Value = "18005550100" });
            // This row has the same key and scope as the second insert, so it replaces that row;
            // the four inserts leave three rows.
            Orm.FieldTech.InsertOrReplace(new SettingTable { Scope = SettingScope.Server, Key = "Radius", Value = "30" });

            Assert.Equal(3, Orm.FieldTech.Table<SettingTable>().Count());
            // The User value "20" wins over the Server value, which is now "30".
            Assert.Equal("20", Settings.GetKey<string>("Radius"));
            Assert.Equal("18005550100", Settings.GetKey<string>("SupportNumber"));
        }
    }
}
