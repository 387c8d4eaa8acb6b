/*
 * Checks the site's licence answer against what LicenseBL itself decides for the same data. Seed
 * rewrites the system parameter rows with a serial, a registered user and the fixed Code. Expected
 * builds a LicenseBL from that same serial, user and Code and turns any exception into its
 * message. Each test seeds first, then calls the site and compares its error with Expected, so the
 * tests follow whatever rule LicenseBL enforces instead of copying it.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VetWebApi.BL;
using VetWebApi.Models;
using VetWebApi.Models.LicenseModel;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>
    /// The licence codes stored here are no keys: the jobs must answer what LicenseBL computes.
    /// </summary>
    public class LicenseTests
    {
        /// <summary>
        /// Seed stores this value in tPA_SysParamInst and Expected hands it to LicenseBL, so the
        /// site and the test judge the same code.
        /// </summary>
        private const string Code = "0A1B2C3D4E5F60718293A4B5C6D7E8";

        [Theory]
        [InlineData("654321", "Practice")]
        [InlineData("654321", "")]
        public void LicenseAnswersWhatLicenseBLComputes(string serial, string regUser)
        {
            Seed(serial, regUser);
            var body = Site.Json(Site.Get("api/license", Db.User, Db.Password));
            Assert.False((bool)body["success"]);
            // Expected answers null when LicenseBL throws nothing, so this also pins the case
            // where the site reports no error text.
            Assert.Equal(Expected(serial, regUser), (string)body["error"]);
        }

        [Fact]
        public void DatabaseDetailAnswersBuildLocalisationAndTheLicenceError()
        {
            Seed("654321", "Practice");
            var body = Site.Json(Site.Get("api/database/detail", Db.User, Db.Password, Db.DbId(Db.Erp)));
            Assert.Equal(Expected("654321", "Practice"), (string)body["error"]);

            // With tPA_SysParamInst empty there is no code to check, and the detail now answers
            // the seeded build and localisation with an empty licenseList.
            Db.Execute(Db.Erp, "delete from tPA_SysParamInst");
            var detail = Site.Json(Site.Get("api/database/detail", Db.User, Db.Password, Db.DbId(Db.Erp)))["results"];
            Assert.Equal("20500", (string)detail["anBuildNo"]);
            Assert.Equal("SI", (string)detail["acLocalisation"]);
            Assert.Equal("10.0.25", (string)detail["acServerVersion"]);
            Assert.Equal(1, (int)detail["minMobileVersionCode"]);
            Assert.Empty((JArray)detail["licenseList"]);
        }

        private static void Seed(string serial, string regUser)
        {
            Db.Execute(Db.Erp, "delete from tPA_SysParamSys; delete from tPA_SysParamInst");
            Db.Execute(Db.Erp, "insert into tPA_SysParamSys (acSerialNo, acRegUser, anBuildNo, acLocalization) values (@serial, @regUser, 20500, 'SI')", new { serial, regUser });
            Db.Execute(Db.Erp, "insert into tPA_SysParamInst (acCode) values (@Code)", new { Code });
        }

        private static string Expected(string serial, string regUser)
        {
            try
            {
                // Only the constructor's outcome matters here: a thrown exception's message is the
                // error the site must answer.
                new LicenseBL(new License { acCode = Code }, new RegUser { acSerialNo = serial, acRegUser = regUser });
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
