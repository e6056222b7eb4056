using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Stats;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class StatisticsTests
    {
        private readonly DatabaseFixture _db;

        public StatisticsTests(DatabaseFixture db)
        {
            _db = db;
        }

        private int NewTargetGroup(Guid mandatorId, string title)
        {
            return Convert.ToInt32(_db.Server.Scalar(string.Format(
                "INSERT INTO tblTargetGroups (title, mandator_id) VALUES ('{0}', '{1}'); SELECT last_insert_rowid();", title, mandatorId)));
        }

        [Fact]
        public void PlatformStatisticsCountTheMandatorsUsersAndTheirTargetGroups()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Stats"));
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna"));
            int bert = _db.CreateUser(mandator, DatabaseFixture.UniqueName("bert"));
            _db.CreateUser(mandator, DatabaseFixture.UniqueName("carl"));
            int sales = NewTargetGroup(mandator.Id, "Sales"), service = NewTargetGroup(mandator.Id, "Service");
            BOUser.AssignZielgruppe(anna, sales.ToString());
            BOUser.AssignZielgruppe(bert, sales.ToString());
            BOUser.AssignZielgruppe(anna, service.ToString());

            var platform = new BOPlatform(new VOMandator(mandator.Id), false);
            Assert.Equal(3, platform.GetUsersCount(null, DateTime.Now, true));
            Assert.Equal(2, platform.GetUsersCount(new VOTargetGroup(sales), DateTime.Now, true));
            Assert.Equal(2, platform.GetMappedUsersCount(DateTime.Now));
            Assert.Equal(new[] { "Sales:2", "Service:1" }, platform.GetTargetGroupsWithUsers(null).Rows.Cast<DataRow>()
                .Select(r => r["title"] + ":" + r["usersCount"]));

            BOUser.ResignZielgruppe(bert, sales.ToString());
            Assert.Equal(1, platform.GetUsersCount(new VOTargetGroup(sales), DateTime.Now, true));
            Assert.Equal(1, platform.GetMappedUsersCount(DateTime.Now));
        }

        [Fact]
        public void PlatformStatisticsNeedAMandator()
        {
            var platform = new BOPlatform();

            var error = Assert.Throws<Exception>(() => platform.GetUsersCount(null, DateTime.Now, true));
            Assert.Contains("mandator == null", error.Message);
        }
    }
}
