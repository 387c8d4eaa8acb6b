using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class OwnersTests
    {
        static JToken Post(string path, string json = "{}") => Site.Json(Site.Send(HttpMethod.Post, path, Db.User, Db.Password, json: json));

        /// <summary>Registers a device through the site, as the app does, and answers its uuid.</summary>
        public static string RegisterDevice(string docTypeTreatment = "3200")
        {
            var uuid = "owners-" + Guid.NewGuid().ToString("N");
            var body = Post("api/device/register", $"{{\"acDeviceID\":\"{uuid}\",\"acDeviceName\":\"Tablet\",\"acDocTypeMobileInv\":\"3000\",\"acDocTypeIssue\":\"3100\",\"acDocTypeTreatment\":\"{docTypeTreatment}\",\"acCashDocType\":\"3300\",\"acIdCode\":\"T1\"}}");
            Assert.True((bool)body["success"], (string)body["error"]);
            return uuid;
        }

        [Fact]
        public void ARegisteredDeviceIsActiveForTheVetsErpUserAndAnUnknownOneIsNot()
        {
            var uuid = RegisterDevice();
            Assert.True((bool)Post($"api/device/{uuid}/active")["results"]["deviceActive"]);
            var owner = Db.Query<int>(Db.Erp, "select d.anUserIns from tVT_LinkMobileDevices d join tPA_User u on u.anUserId = d.anUserIns where d.acDeviceID = @uuid and u.acUserId = @user", new { uuid, user = Db.User });
            Assert.Single(owner);
            var unknown = Post("api/device/no-such-device/active");
            Assert.False((bool)unknown["success"]);
            Assert.False((bool)unknown["results"]["deviceActive"]);
        }
    }
}
