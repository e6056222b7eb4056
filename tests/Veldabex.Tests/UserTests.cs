/*
 * Tests the user business layer against the shared database. Every test builds its own
 * organisation, creates users either directly through the fixture or through UserModel as the
 * admin tool does, and then checks the BOUser queries, lookups, changes and deletions by the
 * tables, codes and results they return. The Organisation helper grants the administrator role
 * three functions for the new mandator and clears the AppUser caches, so AppUser.Get for the admin
 * has to come after it. No test here creates the user named Muster who appears in expected lists;
 * each organisation already has that user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    /// <summary>
    /// Joining the Database collection lets xUnit pass in the shared DatabaseFixture and keeps
    /// these tests from running in parallel with the other classes of that collection.
    /// </summary>
    [Collection("Database")]
    public class UserTests
    {
        private readonly DatabaseFixture _db;

        public UserTests(DatabaseFixture db)
        {
            _db = db;
        }

        /// <summary>An organisation whose administrators may assign roles and see all target groups and units.</summary>
        private Organisation Organisation(string name)
        {
            var org = new Organisation(_db, name);
            // Each function is applied to the administrator role for this organisation's mandator,
            // so the rights given here are tied to that mandator.
            foreach (Function function in new[] { Function.FcnAssignRoles2Users, Function.FcnIsAuthorizedForAllTGs, Function.FcnIsAuthorizedForAllOrgUnits })
            {
                BORole.ApplyRoleFunction(BORole.ROLE_ID_ADMINISTRATOR, (int)function, org.Mandator.Id);
            }
            // The rights changed after users may already have been cached, so the caches are
            // cleared before any AppUser is fetched that should carry the new functions.
            AppUser.ClearCaches();
            return org;
        }

        /// <summary>A new user as the admin tool starts one: initialised for the administrator's mandator.</summary>
        private static UserModel NewUser(AppUser admin, string logon, string lastName)
        {
            var user = new UserModel();
            // Initialisation comes first, so the values assigned after it are the ones Save later
            // stores.
            user.InitPageData(admin);
            user.Logon = logon;
            user.Password = "Sommer#2026";
            // The first name is the logon with its first letter in upper case, so carla gives
            // Carla. An empty logon would throw here.
            user.FirstName = char.ToUpperInvariant(logon[0]) + logon.Substring(1);
            user.LastName = lastName;
            return user;
        }

        /// <summary>
        /// Reads the nachname column in the row order the query returned, so the assertions check
        /// both the filter and the sort.
        /// </summary>
        private static string[] LastNames(DataTable users) => users.AsEnumerable().Select(r => (string)r["nachname"]).ToArray();

        [Fact]
        public void ImportsUsersEditsOneFindsAndDeletesThem()
        {
            Organisation org = Organisation("Versicherung");
            AppUser admin = AppUser.Get(org.Admin.UserId);
            // anna and bert are written directly to the database, so only carla goes through the
            // admin tool path. anna's id is kept for the delete at the end.
            int anna = _db.CreateUser(org.Mandator, "anna", firstName: "Anna", lastName: "Albers");
            _db.CreateUser(org.Mandator, "bert", firstName: "Bert", lastName: "Brandt");

            UserModel carla = NewUser(admin, "carla", "Conrad");
            carla.Role = BORole.ROLE_ID_TRAINER;
            carla.Office = "Hamburg";
            carla.InternalID = "P-17";
            carla.BusinessContact.EMail = "carla@example.org";
            carla.BusinessContact.Town = "Hamburg";
            // Saving fills carla.UserID, which the reload below depends on.
            carla.Save(admin);

            // Only the id is set. InitPageData then loads the stored values, which the next two
            // assertions compare with what was saved.
            var loaded = new UserModel { UserID = carla.UserID };
            loaded.InitPageData(admin);
            Assert.Equal(("carla", "Carla Conrad", BORole.ROLE_ID_TRAINER, "Hamburg", "P-17"), (loaded.Logon, loaded.FirstName + " " + loaded.LastName, loaded.Role, loaded.Office, loaded.InternalID));
            Assert.Equal(("carla@example.org", "Hamburg"), (loaded.BusinessContact.EMail, loaded.BusinessContact.Town));
            loaded.LastName = "Conrad-Meyer";
            loaded.Office = "Bremen";
            loaded.Role = BORole.ROLE_ID_AUTHOR;
            loaded.Save(admin);

            // The logon is qualified with the mandator's name and a backslash. The AppUser's Name
            // joins first and last name, and its SecurityId carries the role id.
            AppUser changed = AppUser.Get(org.Mandator.Name + "\\carla");
            Assert.Equal(("Carla Conrad-Meyer", BORole.ROLE_ID_AUTHOR, "Bremen"), (changed.Name, changed.SecurityId, (string)BOUser.Select(carla.UserID)["office"]));

            int count = 0;
            // With no filter, page 1 and up to 10 rows, all four users of the mandator come back
            // in ascending last-name order.
            DataTable all = BOUser.SelectUsersByFilter(admin, null, null, null, null, false, null, null, org.Mandator.Id, null, null, null, null, BOUser.SortSpec.LastNameAsc, 1, 10, ref count);
            Assert.Equal(new[] { "Albers", "Brandt", "Conrad-Meyer", "Muster" }, LastNames(all));
            // Each of the four users has an r in the name, so the descending order is Muster,
            // Conrad-Meyer, Brandt, Albers. The arguments 3 and 2 return the third and fourth
            // rows, while count still reports all four matches.
            DataTable page = BOUser.SelectUsersByFilter(admin, "r", null, null, null, false, null, null, org.Mandator.Id, null, null, null, null, BOUser.SortSpec.LastNameDesc, 3, 2, ref count);
            Assert.Equal(new[] { "Brandt", "Albers" }, LastNames(page));
            Assert.Equal(4, count);
            // The German column names Nachname and Vorname, each with a direction, map to the
            // matching sort specs.
            Assert.Equal((BOUser.SortSpec.LastNameAsc, BOUser.SortSpec.FirstNameAsc), (BOUser.DetermineSortSpecStatistics("Nachname", "asc"), BOUser.DetermineSortSpecStatistics("Vorname", "asc")));

            // Delete takes the id to remove and the acting user's id. If Success is false, the
            // result's Error text becomes the assertion message.
            var deleted = new BOUser().Delete(anna, admin.UserId);
            Assert.True(deleted.Success, deleted.Error);
            // The same unfiltered query no longer contains Albers, so the delete took effect at
            // once.
            Assert.Equal(new[] { "Brandt", "Conrad-Meyer", "Muster" }, LastNames(BOUser.SelectUsersByFilter(admin, null, null, null, null, false, null, null, org.Mandator.Id, null, null, null, null, BOUser.SortSpec.LastNameAsc, 1, 10, ref count)));
        }

        [Fact]
        public void SelectsTheUsersOfTheTargetGroupsGiven()
        {
            Organisation org = Organisation("Spedition");
            AppUser admin = AppUser.Get(org.Admin.UserId);
            int north = org.CreateTargetGroup("Nord"), south = org.CreateTargetGroup("Sued"), west = org.CreateTargetGroup("West");
            var members = new[] { ("dirk", "Dorn", north), ("eva", "Engel", south), ("finn", "Fuchs", west) };
            foreach (var (logon, lastName, group) in members)
            {
                UserModel user = NewUser(admin, logon, lastName);
                // The group is added to the model before Save, which stores the membership
                // together with the user.
                user.AssignedTargetGroups.Add(group);
                user.Save(admin);
            }

            int count = 0;
            // Passing north and west returns the members of either group, Dorn and Fuchs, but not
            // Engel from south. Users in no listed group, such as Muster, are left out as well.
            DataTable found = BOUser.SelectUsersByFilter(admin, null, null, new List<int> { north, west }, null, false, null, null, org.Mandator.Id, null, null, null, null, BOUser.SortSpec.LastNameAsc, 1, 10, ref count);

            Assert.Equal(new[] { "Dorn", "Fuchs" }, LastNames(found));
        }

        [Fact]
        public void RefusesAnEmployeeIdAnotherUserHas()
        {
            Organisation org = Organisation("Handel");
            AppUser admin = AppUser.Get(org.Admin.UserId);
            // the library has no writer for resource strings: seeded
            _db.Server.Execute($"INSERT INTO tblResourceStrings (mandator_id, language_id, resourceKey, resourceValue) VALUES " +
                $"('{org.Mandator.Id}', 1031, 'AdminTool.General.Message.NonUniqueXFormat', '{{0}} ist schon vergeben'), " +
                $"('{org.Mandator.Id}', 1031, 'AdminTool.Teilnehmer.Label.Martikelnummer', 'Personalnummer')");
            // gina is saved with P-1, so that a stored user already holds that employee id.
            UserModel first = NewUser(admin, "gina", "Graf");
            first.InternalID = "P-1";
            first.Save(admin);

            UserModel second = NewUser(admin, "hans", "Horn");
            second.InternalID = "P-1";
            // hans is never saved. Validate checks the model as it stands against the stored users
            // and builds its message from the two seeded resource strings, with the label filling
            // {0}.
            var results = second.Validate(new ValidationContext(second)).ToList();

            // UserModel.Validate asks dbo.fn_UniqueUserAttribute in its own SQL text
            Assert.Equal("Personalnummer ist schon vergeben", Assert.Single(results).ErrorMessage);
            // A value no other user holds yields no result, so the earlier error came from the
            // duplicate, not from the form of the id.
            second.InternalID = "P-2";
            Assert.Empty(second.Validate(new ValidationContext(second)));
        }

        [Fact]
        public void ChangesAUserAndFindsHimByLoginEmployeeIdAndRegisterNumber()
        {
            Organisation org = Organisation("Makler");
            // Import answers 0 for this record with a mandator. The employee id P-7, given last,
            // is how the lookup below finds jana.
            Assert.Equal(0, BOUser.Import("jana", "Sommer#2026", "Jana", "Jung", null, "Vertrieb", null, "Kiel", "DEU", "Learner", null, org.Mandator.Id, false, (int)Gender.female, null, "P-7"));
            // GetUserIdByEmployeeId returns a nullable id, and Value would throw if no user of the
            // mandator had P-7.
            int jana = BOUser.GetUserIdByEmployeeId("P-7", org.Mandator.Id).Value;
            Assert.Equal(1, BOUser.Import("lara", "Sommer#2026", "Lara", "Lang", null, null, null, null, null, null, null, null, null, null, false));
            int kai = _db.CreateUser(org.Mandator, "kai", firstName: "Kai", lastName: "Kern");
            Assert.True(BOUser.UserExists("jana", org.Mandator.Id));
            // Passing jana's own id as the third argument leaves her out of the check. Although
            // jana came in through Import, UserHasImporterID is false for her.
            Assert.False(BOUser.UserExists("jana", org.Mandator.Id, jana) || BOUser.UserHasImporterID(jana));

            // The first assignment of D-1234 answers 0. Giving the same external id to kai answers
            // 2, and the lookups below still find only jana.
            Assert.Equal(0, BOUser.AssignExternalId(jana, "D-1234"));
            Assert.Equal(2, BOUser.AssignExternalId(kai, "D-1234"));
            // The spaces around the register number do not stop the match, and the user id found
            // comes back through the out parameter.
            Assert.True(BOUser.SelectByRegisterNumber(" D-1234 ", org.Mandator.Id, out int found));
            Assert.Equal((jana, "D-1234"), (found, BOUser.GetAgentID(jana, org.Mandator.Id)));

            // Change takes the user id, language and role as strings and answers 0. The details
            // below show language 1033 and the trainer role.
            Assert.Equal(0, BOUser.Change(jana.ToString(), "1033", BORole.ROLE_ID_TRAINER.ToString(), "1"));
            BOUser.SetLanguage(kai, 1036);
            // The unknown logon nobody yields no entry, and the entries come back as jana then
            // kai, not in the order asked. kai was created without a gender and reports
            // Gender.none.
            var details = BOUser.GetUsersBasicDetailsByMandatorAndLogon(org.Mandator.Id, new[] { "kai", "jana", "nobody" }).Value;
            Assert.Equal(new[] { ("jana", 1033, Gender.female), ("kai", 1036, Gender.none) }, details.Select(d => (d.Logon, d.LanguageId, d.Gender)));
            Assert.Equal(BORole.ROLE_ID_TRAINER, AppUser.Get(jana).SecurityId);

            Assert.True(BOUser.SetReminderSettings(AppUser.Get(kai), true, 3, false, true, true, false, false));
            DataRow reminders = BOUser.SelectNotificationSettings(kai);
            Assert.Equal((true, 3, true, false), ((bool)reminders["remindAppointment"], (int)reminders["remindAppointmentBefore"], (bool)reminders["remindNews"], (bool)reminders["remindForumASAP"]));
        }

        [Fact]
        public void ListsUsersForAdministrationExportAndAutocomplete()
        {
            Organisation org = Organisation("Reederei");
            AppUser admin = AppUser.Get(org.Admin.UserId);
            // lena joins Kapitaene and gets an e-mail address while max gets neither, which the
            // filters below tell apart.
            int captains = org.CreateTargetGroup("Kapitaene");
            UserModel lena = NewUser(admin, "lena", "Lorenz");
            lena.Division = "Nautik";
            lena.BusinessContact.EMail = "lena@example.org";
            lena.AssignedTargetGroups.Add(captains);
            lena.Save(admin);
            UserModel max = NewUser(admin, "max", "Meier");
            max.Division = "Technik";
            max.Save(admin);

            int count = 0;
            // Search text l together with the Kapitaene group id, passed as a string, leaves only
            // Lorenz.
            Assert.Equal(new[] { "Lorenz" }, LastNames(BOUser.SelectByFilter(admin, "l", null, captains.ToString(), null, BOUser.SortSpec.LastNameAsc, 1, 10, ref count, org.Mandator.Id, false, null)));
            // The M in this parameter matches Muster and Meier, listed in descending order. count
            // then holds 2 from this call.
            Assert.Equal(new[] { "Muster", "Meier" }, LastNames(BOUser.SelectByFilter(admin, null, "M", null, null, BOUser.SortSpec.LastNameDesc, 1, 10, ref count, org.Mandator.Id, null, null)));
            Assert.Equal(2, count);

            // The % pattern matches every user, and with the true flag only those with an e-mail
            // address remain, which here is lena alone.
            DataTable withMail = BOUser.GetUsersData(org.Mandator.Id, admin, BOUser.SortSpec.CodeNameAsc, 1, 10, "%", null, null, true, ref count, null);
            Assert.Equal(new[] { ("lena", "lena@example.org") }, withMail.AsEnumerable().Select(r => ((string)r["loginName"], (string)r["email"])));
            Assert.Equal(new[] { lena.UserID }, BOUser.GetUsersForAutocomplete(org.Mandator.Id, "Lor", 5, null, true).AsEnumerable().Select(r => (int)r["user_id"]));
            // Autocomplete over the whole mandator returns the admin, lena and max: three rows
            // within the limit of 5.
            Assert.Equal(3, BOUser.GetAllUsersForAutocomplete(org.Mandator.Id, 5).Rows.Count);
            Assert.Equal(new[] { "Nautik", "Technik" }, BOUser.GetDivisions(org.Mandator.Id).AsEnumerable().Select(r => (string)r["division"]));

            // The export answers 0 and covers all mandators, so the row is picked by mandator name
            // and login. Its targetGroups column holds the group's name.
            Assert.Equal(0, BOUser.GetAllForExport(out DataTable export));
            DataRow exported = export.AsEnumerable().Single(r => (string)r["mandator"] == org.Mandator.Name && (string)r["login"] == "lena");
            Assert.Equal(("Lorenz", "Kapitaene"), ((string)exported["lastname"], (string)exported["targetGroups"]));
        }

        [Fact]
        public void KeepsTheTutorsOfAnItemAndDeletesAUserForGood()
        {
            Organisation org = Organisation("Akademie");
            AppUser admin = AppUser.Get(org.Admin.UserId);
            int ute = _db.CreateUser(org.Mandator, "ute", firstName: "Ute", lastName: "Ulm"), vera = _db.CreateUser(org.Mandator, "vera", firstName: "Vera", lastName: "Vogt");
            Guid item = DatabaseFixture.CreateItem(admin, ItemType.Document, "Brandschutz");
            // The third argument orders the tutors. vera, with 1, comes before ute, with 2, in the
            // list below, even though ute was created first.
            BOUser.AssignItem(vera, item.ToString(), 1);
            BOUser.AssignItem(ute, item.ToString(), 2);
            Assert.Equal(new[] { "Vogt", "Ulm" }, BOUser.SelectTutorsForTheme(item, org.Mandator.Id).AsEnumerable().Select(r => (string)r["LastName"]));
            Assert.Equal(new[] { "Ulm" }, BOUser.SelectUsersForItem(item, org.Mandator.Id, "u").AsEnumerable().Select(r => (string)r["LastName"]));
            Assert.True(BOUser.DeleteUserItemPhysical(admin, vera, item));
            // Once the assignment is gone, a second physical delete answers false.
            Assert.False(BOUser.DeleteUserItemPhysical(admin, vera, item));

            BOTrainers.Create(org.Mandator.Id, false, ute, null, null, null, null, null, null, null, null, null, null, null);
            Assert.Equal((BOUser.UserTrainerStatus.Trainer, BOUser.UserTrainerStatus.User), (BOUser.IsUserTrainer(ute), BOUser.IsUserTrainer(vera)));

            // Werkstatt is created below Schule, with the third argument naming its parent.
            Guid school = org.CreateUnit("Schule", DatabaseFixture.UniqueName("S")), workshop = org.CreateUnit("Werkstatt", DatabaseFixture.UniqueName("W"), school);
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { vera }, new Dictionary<Guid, OrganisationUnitPosition> { { workshop, OrganisationUnitPosition.Employee } });
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { admin.UserId }, new Dictionary<Guid, OrganisationUnitPosition> { { workshop, OrganisationUnitPosition.Manager } });
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { ute }, new Dictionary<Guid, OrganisationUnitPosition> { { school, OrganisationUnitPosition.Manager } });
            // With false, only the manager of vera's own unit, the admin of Werkstatt, is
            // returned. With true, ute as manager of the parent unit follows.
            Assert.Equal(new[] { admin.UserId }, BOUser.GetUsersOUManagers(vera, false).AsEnumerable().Select(r => (int)r["user_id"]));
            Assert.Equal(new[] { admin.UserId, ute }, BOUser.GetUsersOUManagers(vera, true).AsEnumerable().Select(r => (int)r["user_id"]));

            // The codes are 0 when ute is deleted, 2 when the acting admin names himself, and 1
            // once ute is already gone.
            Assert.Equal(0, BOUser.DeleteUserPhysical(ute, admin.UserId));
            Assert.Equal(2, BOUser.DeleteUserPhysical(admin.UserId, admin.UserId));
            Assert.Equal(1, BOUser.DeleteUserPhysical(ute, admin.UserId));
            // Deleting ute also removed her as manager of Schule. With vera's assignment deleted
            // earlier, the item is left with no tutors.
            Assert.Equal(new[] { admin.UserId }, BOUser.GetUsersOUManagers(vera, true).AsEnumerable().Select(r => (int)r["user_id"]));
            Assert.Equal(0, BOUser.SelectTutorsForTheme(item, org.Mandator.Id).Rows.Count);
        }

        [Fact]
        public void CreditPointsOfUsersAreListedWithTheirStatus()
        {
            var org = Organisation("CreditPoints");
            // Besides the helper's three functions, evaluation over organisation units is granted,
            // and the caches are cleared again so the admin fetched next carries it.
            BORole.ApplyRoleFunction(BORole.ROLE_ID_ADMINISTRATOR, (int)Function.FcnIsAuthorizedForEvalOfOrgUnits, org.Mandator.Id);
            AppUser.ClearCaches();
            AppUser admin = AppUser.Get(org.Admin.UserId);
            int anna = _db.CreateUser(org.Mandator, "anna", lastName: "Albers"), ben = _db.CreateUser(org.Mandator, "ben", lastName: "Bauer");
            int advisers = org.CreateTargetGroup("Advisers");
            BOUser.AssignZielgruppe(anna, advisers.ToString());
            BOUser.AssignZielgruppe(ben, advisers.ToString());
            // The document counts 600 toward education time. The qualification below asks for 900,
            // with periods of 12 months.
            var law = new Veldabex.Web.Model.AdminTool.ContentManagement.ItemModel { ItemType = ItemType.Document, Title = "Law", EducationTime = 600, LearningContent = "Law" };
            law.Save(admin);
            var idd = new Veldabex.BizObjects.Model.AdminTool.ContentManagement.QualificationModel { Title = "IDD", MinTime = 900, MinTimeYearly = 900,
                QualificationPeriodMonths = 12, RollingPeriodMonths = 12, CodeKey = DatabaseFixture.UniqueName("IDD") };
            // Linking the advisers group and the item ties both users and the document to the
            // qualification.
            idd.AssignedTargetGroups.Add(advisers);
            idd.ItemsAssigned.Add(law.Id.Value, "Law");
            idd.Save(admin);
            // anna passed the item in her running period (the status job writes it), ben has a period without
            _db.Server.Execute(string.Format("INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate) VALUES ('{0}', {1}, '{2}', 2, getdate());" +
                "INSERT INTO tblUserQualificationPeriods (id, qualification_id, user_id, startDate, endDate) SELECT lower(newid()), '{3}', intUserCn, " +
                "dateadd('month', -1, getdate()), dateadd('month', 11, getdate()) FROM tableUsers WHERE intUserCn IN ({1}, {4})", System.Guid.NewGuid(), anna, law.Id, idd.Id, ben));

            int count = 0;
            // With the advisers group and the qualification as filters, anna is credited the
            // item's 600 from her status row. ben's period has no such row, so he gets 0. Their
            // statuses are Green and Yellow.
            DataTable list = BOUser.SelectByFilterTargetGroupAndCPs(admin, "", new List<int> { advisers }, null, idd.Id, 0, null, null, null, null,
                BOQualifications.QualificationStatus.All, BOUser.SortSpec.LastNameAsc, 1, null, ref count, org.Mandator.Id, false);
            Assert.Equal(new[] { ("Albers", 600, (int)BOQualifications.QualificationStatus.Green), ("Bauer", 0, (int)BOQualifications.QualificationStatus.Yellow) },
                list.AsEnumerable().Select(r => ((string)r["nachname"], (int)r["acquiredEducationTime"], (int)r["qualificationStatus"])));
            Assert.Equal(2, count);
            // Search text ben with an empty group list finds Bauer alone, and count follows this
            // call with 1.
            DataTable iddList = BOUser.SelectByFilterTargetGroupAndIDDbase(admin, "ben", new List<int>(), null, idd.Id, null, 1, null, ref count, false, false);
            Assert.Equal(new[] { "Bauer" }, LastNames(iddList));
            Assert.Equal(1, count);
        }
    }
}
