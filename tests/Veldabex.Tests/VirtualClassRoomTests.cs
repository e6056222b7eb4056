using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.User;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.BizObjects.VirtualClassRoom.Netucate;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// The virtual class room jobs (vitero, netucate) against the virtual class room stand-in, with the data in the SQL Server stand-in.
    /// </summary>
    [Collection("Database")]
    public class VirtualClassRoomTests : IClassFixture<VirtualClassRoomStandIn>
    {
        private readonly DatabaseFixture _database;
        private readonly VirtualClassRoomStandIn _classRoom;

        public VirtualClassRoomTests(DatabaseFixture database, VirtualClassRoomStandIn classRoom)
        {
            _database = database;
            _classRoom = classRoom;
        }

        private Mandator CreateMandator(Providers provider)
        {
            return _database.CreateMandator(DatabaseFixture.UniqueName("Klassenraum"), new Dictionary<string, string>
            {
                { "VirtualClassRoom.Provider", provider.ToString() },
                { "VirtualClassRoom.APIUrl", provider == Providers.vitero ? _classRoom.ViteroUrl : _classRoom.NetucateUrl },
                { "VirtualClassRoom.CustomerId", VirtualClassRoomStandIn.Customer },
                { "VirtualClassRoom.RegistrarName", VirtualClassRoomStandIn.Registrar },
                { "VirtualClassRoom.RegistrarPassword", VirtualClassRoomStandIn.Password }
            });
        }

        [Fact]
        public void NetucatePasswordIsSetToTheUsersClassRoomPassword()
        {
            Mandator mandator = CreateMandator(Providers.netucate);
            string login = DatabaseFixture.UniqueName("netucate");
            AppUser user = AppUser.Get(_database.CreateUser(mandator, login, firstName: "Nora", lastName: "Netz"), false);
            IVirtualClassRoomAPI api = VirtualClassRoomAPIFactory.CreateAPI(mandator, user);
            string netucateId = api.AddUser(new NetucateUserV3(string.Empty, login, "Nora", "Netz", "nora@example.org", VirtualClassRoomUserRoleType.user) { Password = "Anfang#2026" }, mandator.Name);
            Assert.False(string.IsNullOrEmpty(netucateId), api.LastError);

            PasswordManager.UpdateNetucatePassword(user, "Sommer#2027");

            XElement netucateUser = _classRoom.State().Element("netucate").Elements("user").Single(u => (string)u.Attribute("id") == netucateId);
            Assert.Equal(login, (string)netucateUser.Attribute("loginName"));
            Assert.Equal(VirtualClassRoomHelper.GetPasswordForUser(login, mandator.NetucateVersion), (string)netucateUser.Attribute("password"));
            Assert.Equal("Nora", api.GetUser(netucateId).FirstName);
        }
    }
}
