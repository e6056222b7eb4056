using System;
using System.Collections.Generic;
using Veldabex.BizObjects.TrainingActions;
using Xunit;

namespace Veldabex.Tests
{
    public class TrainingActionHelperTests
    {
        [Fact]
        public void TurnsUserStatusesIntoATableWithTheColumnNamesOfTheAttributes()
        {
            var mandator = Guid.NewGuid();
            var table = new List<TrainingActionUserStatus>
            {
                new TrainingActionUserStatus { UserId = 7, Logon = "anna", StatusCode = "BOOKED", MandatorId = mandator, LanguageId = 1 },
                new TrainingActionUserStatus { UserId = 8, Logon = "ben", CertificateId = mandator }
            }.ConvertToDataTable();

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(typeof(Guid), table.Columns["certificate_id"].DataType);
            Assert.Equal(7, table.Rows[0]["user_id"]);
            Assert.Equal("anna", table.Rows[0]["logon"]);
            Assert.Equal("BOOKED", table.Rows[0]["statusCode"]);
            Assert.Equal(mandator, table.Rows[0]["mandator_id"]);
            Assert.Equal(DBNull.Value, table.Rows[0]["certificate_id"]);
            Assert.NotNull(table.Columns["bookingOrganisationUnit_id"]);
        }

        private class Entry
        {
            [ColumnName("entry_id")] public int Id { get; set; }

            public string Title { get; set; }
        }

        [Fact]
        public void GenericTableTakesThePropertyNameWhereThereIsNoAttribute()
        {
            var table = new List<Entry> { new Entry { Id = 3, Title = "Erste Hilfe" } }.ConvertGenericToDataTable();

            Assert.Equal(3, table.Rows[0]["entry_id"]);
            Assert.Equal("Erste Hilfe", table.Rows[0]["Title"]);
        }
    }
}
