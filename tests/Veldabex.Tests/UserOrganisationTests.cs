/*
 * Database-backed xUnit tests for the library's self-registration, target-group, versioning,
 * assignment-rule and organisation-unit APIs. Each test builds an Organisation, which is a new
 * mandator plus its administrator, and saves its target groups and units through the same models
 * the tests later reload. The tests then call the business objects directly and check the
 * DataTables, models and result objects they return, often after a save-and-reload round trip.
 * Every test class joins the "Database" collection, so xUnit runs them one after another against
 * the one DatabaseFixture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.Model.AdminTool.UserManagement;
using Veldabex.BizObjects.Versioning;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.Enums;
using Veldabex.Utils;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Xunit;
using OrganisationUnit = Veldabex.BizObjects.BOOrganisationUnits.OrganisationUnit;
using RuleTargetGroup = Veldabex.BizObjects.Model.AdminTool.ContentManagement.TargetGroup;

namespace Veldabex.Tests
{
    /// <summary>
    /// A mandator of its own with an administrator, and the target groups and organisation units the tests need, made
    /// through the library as the admin tool makes them.
    /// </summary>
    internal sealed class Organisation
    {
        /// <summary>
        /// The mandator every helper below scopes its work to, created in the constructor.
        /// </summary>
        public Mandator Mandator { get; }

        /// <summary>
        /// The acting user passed to every save and query the helpers make, so the rights they run
        /// with are an administrator's.
        /// </summary>
        public AppUser Admin { get; }

        public Organisation(DatabaseFixture db, string name, IDictionary<string, string> settings = null)
        {
            // Any settings given are passed to the new mandator; RulesCustom relies on this to
            // give its mandator a custom-date setting.
            Mandator = db.CreateMandator(DatabaseFixture.UniqueName(name), settings);
            // CreateUser returns an int user id, as the tests' own `int anna =
            // _db.CreateUser(...)` lines show, so the admin is loaded back as an AppUser here.
            Admin = AppUser.Get(db.CreateUser(Mandator, "admin", role: "Administrator"));
        }

        /// <summary>A new target group saved through TargetGroupModel; its id.</summary>
        public int CreateTargetGroup(string title, params int[] managers)
        {
            // The managers become the group's AuthorizedUsersIds; with none the list is empty.
            // TargetGroupTests later reads these ids back through GetTargetGroupManagersList and
            // IsUserTGManager. For "Sales" the description is "about Sales".
            var model = new TargetGroupModel { Title = title, Description = "about " + title, AuthorizedUsersIds = managers.ToList() };
            model.Save(Admin);
            // Id is nullable and is only read after Save, so .Value throws if the save left it
            // unset.
            return model.Id.Value;
        }

        /// <summary>A new organisation unit below <paramref name="parentId"/> (the mandator's root when null); its id.</summary>
        public Guid CreateUnit(string title, string codeKey, Guid? parentId = null)
        {
            // Guid.Empty is the id of a unit not yet saved, and the id read after
            // SaveDataToDatabase is returned. With no parent, the mandator's own id is the parent.
            // That is why GetExpandedOuTreeValues in UnitTrees lists the mandator id as the top of
            // the tree.
            var unit = new OrganisationUnit(Admin, Guid.Empty, parentId ?? Mandator.Id) { Title = title, CodeKey = codeKey };
            unit.SaveDataToDatabase(Admin);
            return unit.Id;
        }

        /// <summary>
        /// Ids of the target groups the user belongs to, in the order the query returns them. The
        /// callers compare against empty or one-element arrays, so that order only matters once a
        /// user has two groups.
        /// </summary>
        public int[] TargetGroupsOf(int userId)
        {
            return BOTargetGroup.SelectByUserID(userId, Admin, true).AsEnumerable().Select(row => row.Field<int>("TargetGroupID")).ToArray();
        }
    }

    /// <summary>
    /// The shared collection hands every class the same DatabaseFixture and keeps their tests from
    /// running in parallel.
    /// </summary>
    [Collection("Database")]
    public class SelfRegistrationTests
    {
        private readonly DatabaseFixture _db;

        public SelfRegistrationTests(DatabaseFixture db)
        {
            _db = db;
        }

        /// <summary>
        /// With a null id this creates a link, and with an existing id it updates that same link:
        /// the test saves "Trade fair" and then renames it to "Trade fair 2027". The positional
        /// flags are fixed. Activation is Manually, so registrations stay pending until
        /// ActivateSelfRegisteredUser is called. The link's Guid is returned.
        /// </summary>
        private static Guid SaveLink(Organisation org, Guid? id, string title, bool isActive)
        {
            return BOSelfRegistration.UpdateSelfRegistrationLink(id, org.Mandator.Id, false, false, title, "registration of " + title,
                isActive, false, null, false, null, true, false, false, BOSelfRegistration.ActivationType.Manually, org.Admin.UserId);
        }

        /// <summary>
        /// Address and contact data are fixed, and the e-mail is built from the login. The Guid
        /// returned identifies the registration, not a user. A user id only exists once the
        /// registration is activated.
        /// </summary>
        private static Guid Register(Organisation org, Guid linkId, string login, string lastName)
        {
            return BOSelfRegistration.CreateSelfRegisteredUser(org.Mandator.Id, linkId, login, "Sommer#2026", null, "Erika", lastName,
                "Hauptstr.", "1", "10115", "Berlin", "Firma", "Vertrieb", "Nord", "030 1", login + "@example.org", null);
        }

        [Fact]
        public void UsersRegisterThroughALinkAndAnActivatedOneGetsItsTargetGroups()
        {
            var org = new Organisation(_db, "SelfReg");
            int sales = org.CreateTargetGroup("Sales");
            int north = org.CreateTargetGroup("North");
            Guid linkId = SaveLink(org, null, "Trade fair", true);
            // The third argument is a comma-separated id list, so both groups go onto the link.
            // The later call passes north in the second position instead. After it, the activated
            // user ends up in sales alone, which shows that the second position takes groups off
            // the link.
            BOSelfRegistration.ApplyTargetGroupsToSelfRegistrationLink(linkId, null, sales + "," + north);
            Guid anna = Register(org, linkId, "anna.self", "Anders");
            Guid ben = Register(org, linkId, "ben.self", "Bauer");

            int count = 0;
            // The fresh mandator has exactly one link, so Single holds. pendingUsers is 2 because
            // neither registration has been acted on yet. The ref parameter receives a count from
            // the query and is reused by the later listings.
            DataRow link = BOSelfRegistration.GetSelfRegistrationLinks(org.Mandator.Id, BOSelfRegistration.SortSpec.TitleAsc, 1, null, ref count).Rows.Cast<DataRow>().Single();
            Assert.Equal(("Trade fair", 2), ((string)link["title"], (int)link["pendingUsers"]));
            var waiting = BOSelfRegistration.GetSelfRegisteredUsers(linkId, BOSelfRegistration.SortSpecUsers.LastnameAsc, 1, null, ref count);
            // Sorted by last name ascending, so Anders (anna.self) comes before Bauer (ben.self).
            Assert.Equal(new[] { "anna.self", "ben.self" }, waiting.AsEnumerable().Select(r => (string)r["login"]));

            SaveLink(org, linkId, "Trade fair 2027", true);
            BOSelfRegistration.ApplyTargetGroupsToSelfRegistrationLink(linkId, north.ToString(), null);
            // Activation creates the user and returns its id. The target groups the user gets are
            // those on the link at this moment, after north was removed.
            int userId = BOSelfRegistration.ActivateSelfRegisteredUser(anna, org.Admin.UserId, "https://lms.example.org", false);
            // Ben's registration is marked Deleted instead of activated. The listing at the end
            // then holds only anna's row, so deleted registrations drop out of
            // GetSelfRegisteredUsers.
            BOSelfRegistration.UpdateSelfRegisteredUser(org.Mandator, ben, null, BOSelfRegistration.ActivationStatus.Deleted, "twice", org.Admin.UserId, 1);

            Assert.Equal("Trade fair 2027", BOSelfRegistration.GetSelfRegistrationLink(linkId, org.Mandator.Id)["title"]);
            DataRow activated = BOSelfRegistration.GetSelfRegisteredUser(anna);
            Assert.Equal((int)BOSelfRegistration.ActivationStatus.Activated, (int)activated["status"]);
            Assert.Equal(userId, (int)activated["user_id"]);
            Assert.Equal("anna.self", AppUser.Get(userId).UserName);
            // Sales only, not sales and north, because north was taken off the link before
            // activation.
            Assert.Equal(new[] { sales }, org.TargetGroupsOf(userId));
            DataRow listed = BOSelfRegistration.GetSelfRegisteredUsers(linkId, BOSelfRegistration.SortSpecUsers.LastnameAsc, 1, null, ref count).Rows.Cast<DataRow>().Single();
            Assert.Equal(("anna.self", (int)BOSelfRegistration.ActivationStatus.Activated), ((string)listed["login"], (int)listed["status"]));
        }

        [Fact]
        public void ADeletedLinkIsNotFound()
        {
            var org = new Organisation(_db, "SelfRegGone");
            Guid linkId = SaveLink(org, null, "Old campaign", true);
            BOSelfRegistration.DeleteSelfRegistrationLink(linkId, org.Admin.UserId);

            // A deleted link reads back as null rather than throwing.
            Assert.Null(BOSelfRegistration.GetSelfRegistrationLink(linkId, org.Mandator.Id));
        }
    }

    [Collection("Database")]
    public class TargetGroupTests
    {
        private readonly DatabaseFixture _db;

        public TargetGroupTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void TargetGroupsAreSavedInVersionsFoundAssignedAndDeleted()
        {
            var org = new Organisation(_db, "Groups");
            int anna = _db.CreateUser(org.Mandator, "anna");
            int ben = _db.CreateUser(org.Mandator, "ben");
            Guid unit = org.CreateUnit("Berlin", "BER");
            // The unit read permission is part of the model's Authorization and is saved with it.
            // The reload below checks that it round-trips.
            var model = new TargetGroupModel { Title = "Trainees", AuthorizedUsersIds = new List<int> { anna } };
            model.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { unit, Right.read } };
            model.Save(org.Admin);
            int other = org.CreateTargetGroup("Interns");

            // The group is loaded by VersioningId, not by Id, and InitPageData fills in the rest.
            // A first save gives version 1.
            var loaded = new TargetGroupModel { VersioningId = model.VersioningId };
            loaded.InitPageData(org.Admin);
            Assert.Equal((model.Id, "Trainees", 1), (loaded.Id, loaded.Title, loaded.Version));
            Assert.Equal(new[] { anna }, loaded.AuthorizedUsersIds);
            Assert.Equal(Right.read, loaded.Authorization.OrganisationUnitsPermissions[unit]);

            loaded.Title = "Apprentices";
            loaded.AuthorizedUsersIds = new List<int> { ben };
            // The second save raises the version to 2 while the Id stays the same. Both facts are
            // checked below through GetTargetGroup and SelectByName.
            loaded.Save(org.Admin);
            // Group ids go to AssignZielgruppe and ResignZielgruppe as strings. In the end ben is
            // in both groups, and anna was added and then taken out again.
            BOUser.AssignZielgruppe(anna, loaded.Id.ToString());
            BOUser.AssignZielgruppe(ben, loaded.Id.ToString());
            BOUser.AssignZielgruppe(ben, other.ToString());
            BOUser.ResignZielgruppe(anna, loaded.Id.ToString());

            DataRow byName = BOTargetGroup.SelectByName("Apprentices", org.Mandator.Id);
            Assert.Equal(model.Id, Convert.ToInt32(byName["id"]));
            Assert.Equal(2, new BOTargetGroup().GetTargetGroup(model.VersioningId.Value, org.Admin, null).Version);
            // The managers list is replaced on save, not merged: only ben remains after anna was
            // swapped for him.
            Assert.Equal(new[] { ben }, BOTargetGroup.GetTargetGroupManagersList(model.Id.Value).Select(m => m.Id));
            Assert.Equal(new[] { "Apprentices", "Interns" }, BOTargetGroup.Select(true, org.Mandator.Id, org.Admin).AsEnumerable().Select(r => (string)r["title"]));
            // One assigned user, ben, because anna was resigned.
            Assert.Equal(1, BOTargetGroup.GetNumberOfAssignedUsers(model.Id.Value));
            // Resigning removes the membership entirely, so anna belongs to no group at all.
            Assert.Empty(org.TargetGroupsOf(anna));

            // The physical delete reports true. Ben's membership of the deleted group goes with
            // it, leaving him only in model.Id.
            Assert.True(BOTargetGroup.DeleteTargetGroupPhysical(other));
            Assert.Equal(new[] { model.Id.Value }, org.TargetGroupsOf(ben));
            Assert.Equal(new[] { "Apprentices" }, BOTargetGroup.Select(true, org.Mandator.Id, org.Admin).AsEnumerable().Select(r => (string)r["title"]));
        }

        [Fact]
        public void ASecondTargetGroupWithTheSameTitleIsReported()
        {
            var org = new Organisation(_db, "GroupsTwice");
            org.CreateTargetGroup("Managers");

            var second = new TargetGroupModel { Title = "Managers" };
            // Validate is called with a null first argument and returns a collection of messages.
            // A title already used in the mandator gives exactly one message, and an unused title
            // gives none.
            Assert.Single(second.Validate(null, org.Admin));
            Assert.Empty(new TargetGroupModel { Title = "Team leads" }.Validate(null, org.Admin));
        }

        private static string[] Titles(DataTable table)
        {
            // Each row's "title" is cast to string, so a row with a DBNull title would throw here.
            return table.AsEnumerable().Select(row => (string)row["title"]).ToArray();
        }

        [Fact]
        public void TargetGroupsAreListedForAssigningImportingAndTheHistory()
        {
            var org = new Organisation(_db, "GroupLists");
            // Anna is a Trainer and becomes the manager of Sales at creation, which drives the
            // manager checks below.
            int anna = _db.CreateUser(org.Mandator, "anna", role: "Trainer");
            int ben = _db.CreateUser(org.Mandator, "ben");
            int sales = org.CreateTargetGroup("Sales", anna);
            int service = org.CreateTargetGroup("Service");
            BOUser.AssignZielgruppe(ben, sales.ToString());
            BOUser.AssignZielgruppe(ben, service.ToString());
            // Removing ben from Service with the Userimport type records how he left. The history
            // check below reads that type back, while the still-active Sales row carries none.
            BOTargetGroup.RemoveUserFromTargetGroup(ben, service, TgAssignmentType.Userimport, org.Admin.UserId);

            // Every group of the mandator is listed with a flag for ben. Sales is flagged true;
            // Service is false after the removal.
            Assert.Equal(new[] { ("Sales", true), ("Service", false) },
                BOTargetGroup.SelectAllAssignableTargetGroupEntries(org.Admin, ben).Value.Select(e => (e.Title, e.IsAssigned)));
            Assert.Equal(new[] { ("Sales", true), ("Service", false) },
                BOTargetGroup.SelectAllAssignableTargetGroupsManagersEntries(org.Admin, anna).Value.Select(e => (e.Title, e.IsAssigned)));
            Assert.Contains(BOTargetGroup.SelectTargetGroupManagersForAssignment(sales, null, org.Mandator.Id).Value, m => m.Id == anna && m.IsAssigned);
            // Without a group id, IsUserTGManager asks whether the user manages any group. That
            // makes it true for anna and false for ben, who manages none.
            Assert.Equal((true, false, true, false), (BOTargetGroup.IsUserTGManager(anna, sales), BOTargetGroup.IsUserTGManager(anna, service),
                BOTargetGroup.IsUserTGManager(anna), BOTargetGroup.IsUserTGManager(ben)));
            // Only ben is in either group, and only in Sales, so the count is 1.
            Assert.Equal(1, BOTargetGroup.GetUsersInTargetGroupsCount(new List<int> { sales, service }, org.Mandator.Id));
            // A null assignmentType is turned into 0 so the row can be compared with the expected
            // tuple. The Sales row has no type, and the Service row has Userimport.
            Assert.Equal(new[] { ("Sales", true, 0), ("Service", false, (int)TgAssignmentType.Userimport) },
                BOTargetGroup.GetUserTgAssignmentHistory(ben, org.Mandator.Id, "title", true).AsEnumerable()
                    .Select(r => ((string)r["title"], (bool)r["isAssigned"], r.Field<int?>("assignmentType") ?? 0)));

            var import = new BOUserTargetGroupImport();
            // An unknown login still yields a row, with a null UserId and no target group, instead
            // of being left out. Ben's row names only Sales, since he left Service.
            Assert.Equal(new[] { ("ben", (int?)ben, "Sales"), ("nobody", null, null) },
                import.GetUsersAndTargetGroupsByUserName(org.Mandator.Id, new List<string> { "ben", "nobody" })
                    .Select(r => (r.LoginName, r.UserId, r.TargetGroup?.TargetGroupTitle)));
            Assert.Equal(new[] { "Sales", "Service" }, import.GetTargetGroupListForMandator(org.Mandator.Id).Select(t => t.TargetGroupTitle));
            // Each requested title appears as a key. A title with no group in the mandator maps to
            // null rather than being missing.
            Assert.Equal(new Dictionary<string, int?> { { "Sales", sales }, { "Marketing", null } },
                BOTargetGroup.MatchTargetGroupsByTitle(new List<string> { "Sales", "Marketing" }, org.Mandator.Id));
        }

        [Fact]
        public void TargetGroupsAreFoundThroughTheItemsOfTheirEducationOffers()
        {
            var org = new Organisation(_db, "GroupItems");
            int staff = org.CreateTargetGroup("Staff");
            int guests = org.CreateTargetGroup("Guests");
            // The quiz is created as an item of type Test, which is what makes
            // GetTargetGroupsWithTests and the test lookups below find it.
            Guid quiz = DatabaseFixture.CreateItem(org.Admin, ItemType.Test, "Quiz");
            var module = new ModuleModel { Title = "Basics" };
            // The module is saved first so it has an Id for the ModuleItem. It is then reloaded,
            // given the quiz and saved again.
            module.Save(org.Admin);
            var designed = new ModuleModel { Id = module.Id };
            designed.InitPageData(org.Admin);
            designed.ItemsAssigned = new List<ModuleItem> { new ModuleItem { ModuleId = module.Id.Value, ItemId = quiz, SortOrder = 1 } };
            designed.Save(org.Admin);
            var offer = new EduOfferModel { Title = "Programme" };
            offer.ModulesAssigned = new Dictionary<Guid, string> { { module.Id.Value, "Basics" } };
            offer.TargetGroupsAssigned = new Dictionary<int, string> { { staff, "Staff" } };
            // The offer links the module with staff only. Guests is linked to nothing, which gives
            // the empty results below.
            offer.Save(org.Admin);

            // Each lookup walks the chain item → module → offer → target group from a different
            // end, and only staff is reachable through it.
            Assert.Equal(new[] { "Staff" }, Titles(BOTargetGroup.SelectByItem(quiz, org.Mandator.Id)));
            Assert.Equal(new[] { "Staff" }, Titles(BOTargetGroup.AssignedItemsTargetGroups(module.Id.Value, org.Admin)));
            Assert.Equal(new[] { "Staff" }, Titles(BOTargetGroup.GetTargetGroupsWithTests(org.Mandator.Id, org.Admin)));
            Assert.Equal(new[] { "Staff" }, Titles(BOTargetGroup.SelectByTestID(quiz, org.Admin)));
            Assert.Equal(new[] { "Quiz" }, Titles(BOTargetGroup.GetTestsForTargetGroup(org.Mandator.Id, 1, staff)));
            // GetTestsForTargetGroups takes the group ids as a string, unlike
            // GetTestsForTargetGroup, which takes a single int.
            Assert.Empty(BOTargetGroup.GetTestsForTargetGroups(org.Mandator.Id, 1, guests.ToString()).Rows);
            Assert.Equal(new[] { "Programme" }, Titles(BOTargetGroup.GetAssignedEduOffers(staff, org.Mandator.Id)));
            Assert.Equal(new[] { "Basics" }, Titles(BOTargetGroup.GetAssignedModules(staff, org.Mandator.Id)));
            Assert.Empty(BOTargetGroup.GetAssignedModules(guests, org.Mandator.Id).Rows);
        }
    }

    [Collection("Database")]
    public class VersioningTests
    {
        private readonly DatabaseFixture _db;

        public VersioningTests(DatabaseFixture db)
        {
            _db = db;
        }

        private static List<VersionCommitInfo> TargetGroupTable()
        {
            // One entry naming the target-group table and its "versioning_id" column, so a commit
            // acts on that table only.
            return new List<VersionCommitInfo> { new VersionCommitInfo(TableConstants.TargetGroup, "versioning_id") };
        }

        [Fact]
        public void ATempVersionIsCommittedOrDeleted()
        {
            var org = new Organisation(_db, "Versions");
            int id = org.CreateTargetGroup("Drivers");
            var data = new BOTargetGroup();
            // The group is loaded through the versioning id that SelectByID reports for the id
            // CreateTargetGroup returned.
            var group = data.GetTargetGroup(BOTargetGroup.SelectByID(id).VersioningId.Value, org.Admin, null);
            var commits = new VersionCommitManager(new DbVersionData());

            group.Title = "Truck drivers";
            // A temp version holding the changed title is created, and then deleted before
            // anything is committed.
            int tempVersion = data.CreateTempVersion(group).Value.Version;
            Assert.True(DbVersionData.DeleteTempVersion(group.VersioningId.Value, tempVersion, TableConstants.TargetGroup, "versioning_id").Success);
            // Committing with no temp version pending still reports Success, and the live row
            // keeps "Drivers" at version 1.
            Assert.True(commits.CommitVersion(group.VersioningId.Value, TargetGroupTable()).Success);
            Assert.Equal(("Drivers", 1), (BOTargetGroup.SelectByID(id).Title, BOTargetGroup.SelectByID(id).Version));

            group.Title = "Bus drivers";
            // After the deletion the next temp version is numbered 2. Committing it makes it the
            // live row: title and version change while SelectByID still finds it under the same
            // id.
            Assert.Equal(2, data.CreateTempVersion(group).Value.Version);
            Assert.True(commits.CommitVersion(group.VersioningId.Value, TargetGroupTable()).Success);
            Assert.Equal(("Bus drivers", 2, id), (BOTargetGroup.SelectByID(id).Title, BOTargetGroup.SelectByID(id).Version, BOTargetGroup.SelectByID(id).Id.Value));
        }

        [Fact]
        public void ACommitOfATableThatIsNotVersionedFails()
        {
            var commits = new VersionCommitManager(new DbVersionData());

            // A table name that does not exist produces a Failure result, not an exception.
            var result = commits.CommitVersion(Guid.NewGuid(), new List<VersionCommitInfo> { new VersionCommitInfo("tblNoSuchTable", "id") });

            Assert.True(result.Failure);
        }
    }

    [Collection("Database")]
    public class AssignmentRuleTests
    {
        private readonly DatabaseFixture _db;

        public AssignmentRuleTests(DatabaseFixture db)
        {
            _db = db;
        }

        /// <summary>
        /// Builds an enabled rule whose root ANDs the given conditions and assigns one target group
        /// by title. The group need not exist yet: "Big feet" is never created, and "Externals" is
        /// only created after its rules are saved.
        /// </summary>
        private static AssignmentRuleModel Rule(string title, string targetGroup, params UserCondition[] conditions)
        {
            var rule = new AssignmentRuleModel { Title = title, Description = "rule " + title, IsEnabled = true };
            rule.RootQuery = new QueryTree(conditions.ToList(), Guid.NewGuid(), LogicOperator.AND);
            rule.TargetGroups.Add(new RuleTargetGroup(new List<TargetGroupCondition> { new TargetGroupCondition(Guid.NewGuid(), targetGroup, null, null, null) }, Guid.NewGuid()));
            return rule;
        }

        [Fact]
        public void ARuleAssignsTheUsersItsQueryMatches()
        {
            var org = new Organisation(_db, "Rules");
            Guid sales = org.CreateUnit("Sales", "S");
            Guid salesNorth = org.CreateUnit("Sales north", "S-N", sales);
            Guid service = org.CreateUnit("Service", "SV");
            int anna = _db.CreateUser(org.Mandator, "ext.anna");
            int ben = _db.CreateUser(org.Mandator, "ext.ben");
            int carl = _db.CreateUser(org.Mandator, "carl");
            // Anna and carl are in Sales north (code key "S-N"), and ben is in Service ("SV").
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { anna, carl }, new Dictionary<Guid, OrganisationUnitPosition> { { salesNorth, OrganisationUnitPosition.Employee } });
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { ben }, new Dictionary<Guid, OrganisationUnitPosition> { { service, OrganisationUnitPosition.Employee } });
            int externals = org.CreateTargetGroup("External sales");

            // Two conditions: the login is like "ext." and the code key is like "S". Anna meets
            // both. Ben fails the code key, and carl fails the login, so the job below assigns
            // only anna.
            var rule = Rule("External sales staff", "External sales",
                new UserCondition(Guid.NewGuid(), "descusercn", FieldType.String, "like", "ext.", null, null),
                new UserCondition(Guid.NewGuid(), "codekey", FieldType.String, "like", "S", null, null));
            rule.Save(org.Admin);
            var loaded = new AssignmentRuleModel { Id = rule.Id };
            loaded.InitPageData(org.Admin);
            Assert.Equal(("External sales staff", true), (loaded.Title, loaded.IsEnabled));
            Assert.Equal(new[] { "descusercn", "codekey" }, loaded.RootQuery.Conditions.Select(c => c.FieldName));
            Assert.Equal("External sales", loaded.TargetGroups.Single().Conditions.Single().Title);

            // The job runs the mandator's rules and writes the resulting target-group assignments.
            BOTargetGroup.ExecuteJobTargetGroupAssignmentRules(org.Mandator.Id);
            Assert.Equal(new[] { externals }, org.TargetGroupsOf(anna));
            Assert.Empty(org.TargetGroupsOf(ben));
            Assert.Empty(org.TargetGroupsOf(carl));

            // The code-key value is changed to "SV" on the loaded model, and ChangeDetected is
            // called before the save. The rerun then puts ben, whose unit is "SV", into the group.
            loaded.RootQuery.Conditions[1].Value = "SV";
            loaded.Title = "External service staff";
            loaded.ChangeDetected();
            loaded.Save(org.Admin);
            BOTargetGroup.ExecuteJobTargetGroupAssignmentRules(org.Mandator.Id);
            Assert.Equal(new[] { externals }, org.TargetGroupsOf(ben));
            // Only "SV" counts as used after the edit, and the check is per mandator, so the
            // default mandator reports false for the same key.
            Assert.Equal((true, false, false), (BOOrganisationUnits.IsCodeKeyUsedByTGAssignemntRule("SV", org.Mandator.Id),
                BOOrganisationUnits.IsCodeKeyUsedByTGAssignemntRule("S", org.Mandator.Id), BOOrganisationUnits.IsCodeKeyUsedByTGAssignemntRule("SV", _db.DefaultMandator.Id)));
            int count = 0;
            // The mandator has one rule, listed under its new title.
            DataRow listed = BOTargetGroup.GetTargetGroupAssignmentRules(null, org.Mandator.Id, null, true, 1, null, ref count).Rows.Cast<DataRow>().Single();
            Assert.Equal("External service staff", listed["title"]);
        }

        [Fact]
        public void RulesOnCustomAttributesReadNumbersDatesInTheMandatorsStyleAndTexts()
        {
            // The custom-date setting is given to this mandator only. The date condition below
            // reads it back through ConvertSqlDateFormatOption, so that stored dates such as
            // "15.03.2020" are compared with the value "2019-01-01".
            var org = new Organisation(_db, "RulesCustom", new Dictionary<string, string> { { "AdminTool.UserProperties.CustomDateAttribute.ConvertSqlDateFormatOption", "104" } });
            // Creates a user and stores the three custom attributes as text: a number, a date and
            // a town.
            Func<string, string, string, string, int> user = (login, number, date, town) =>
            {
                int id = _db.CreateUser(org.Mandator, login);
                BOUser.SaveExtendedUserProperty(id, new Dictionary<string, string> { { "customAttribute1", number }, { "customAttribute2", date }, { "customAttribute3", town } }, org.Mandator.Id);
                return id;
            };
            // Each user other than anna fails one condition: ben's "many" is not a number, carl
            // lives in Hamburg and dora's 2018 date is not after 2019-01-01. Anna's 7, 2020 date
            // and Berlin meet all three.
            int anna = user("anna", "7", "15.03.2020", "Berlin"), ben = user("ben", "many", "15.03.2020", "Berlin");
            int carl = user("carl", "9", "15.03.2020", "Hamburg"), dora = user("dora", "9", "01.12.2018", "Berlin");
            int seniors = org.CreateTargetGroup("Senior Berliners");
            var rule = Rule("Senior Berliners", "Senior Berliners",
                new UserCondition(Guid.NewGuid(), "customAttribute1", FieldType.Number, ">", "5", null, null),
                new UserCondition(Guid.NewGuid(), "customAttribute2", FieldType.Date, ">", "2019-01-01", null, null,
                    org.Admin.VeldabexSettings.AdminTool.UserProperties.CustomDateAttribute.ConvertSqlDateFormatOption()),
                new UserCondition(Guid.NewGuid(), "customAttribute3", FieldType.String, "=", "Berlin", null, null));

            int count = 0;
            // The preview runs the rule's SQL before the rule is saved and returns matching users
            // in the "intUserCn" column. It finds only anna, just as the job does afterwards.
            var preview = BOTargetGroup.GetTargetGroupAssignmentRulePreview(org.Mandator.Id, rule.RootQuery.GetSql(org.Mandator.Id), null, null, null, null, null, true, 1, 10, ref count);
            Assert.Equal(new[] { anna }, preview.AsEnumerable().Select(r => Convert.ToInt32(r["intUserCn"])));
            rule.Save(org.Admin);
            BOTargetGroup.ExecuteJobTargetGroupAssignmentRules(org.Mandator.Id);
            Assert.Equal(new[] { seniors }, org.TargetGroupsOf(anna));
            // SelectMany gathers the groups of ben, carl and dora, which must all be empty.
            Assert.Empty(new[] { ben, carl, dora }.SelectMany(org.TargetGroupsOf));
        }

        [Fact]
        public void ARuleOnAFieldUsersDoNotHaveFailsItsCheck()
        {
            var org = new Organisation(_db, "RulesCheck");
            var rule = Rule("Shoe size", "Big feet", new UserCondition(Guid.NewGuid(), "shoesize", FieldType.Number, ">", "44", null, null));

            // A rule on a field that users do not have fails CheckQuery, while the same kind of
            // rule on "descusercn" passes.
            Assert.False(rule.CheckQuery(org.Mandator.Id));
            Assert.True(Rule("Logins", "All", new UserCondition(Guid.NewGuid(), "descusercn", FieldType.String, "like", "a", null, null)).CheckQuery(org.Mandator.Id));
        }

        [Fact]
        public void RulesAreReorderedAndMovedToAPageAndOneUserIsAssignedByThem()
        {
            var org = new Organisation(_db, "RuleOrder");
            // Three rules with identical conditions are saved in the order A, B, C. Only their
            // place in the list tells them apart.
            var rules = new[] { "A", "B", "C" }.Select(title => Rule(title, "Externals",
                new UserCondition(Guid.NewGuid(), "descusercn", FieldType.String, "like", "ext.", null, null))).ToList();
            rules.ForEach(rule => rule.Save(org.Admin));
            // Returns the rule titles in listing order; the count from the ref parameter is not
            // used.
            Func<string[]> order = () =>
            {
                int count = 0;
                return BOTargetGroup.GetTargetGroupAssignmentRules(null, org.Mandator.Id, null, true, 1, null, ref count).AsEnumerable().Select(r => (string)r["title"]).ToArray();
            };

            // Moving C to position 0 gives C, A, B.
            Assert.True(BOTargetGroup.MoveTargetGroupAssignmentRule(new List<Guid> { rules[2].Id.Value }, org.Mandator.Id, 0));
            Assert.Equal(new[] { "C", "A", "B" }, order());
            // After the move to a page, B sits ahead of A: C, B, A.
            BOTargetGroup.MoveTargetGroupAssignmentRulesToPage(new List<Guid> { rules[1].Id.Value }, org.Mandator.Id, null, -1, null, 1, 1);
            Assert.Equal(new[] { "C", "B", "A" }, order());

            int externals = org.CreateTargetGroup("Externals");
            int anna = _db.CreateUser(org.Mandator, "ext.anna");
            int ben = _db.CreateUser(org.Mandator, "ext.ben");
            // Only anna's assignment is updated, so ben stays in no group even though his login
            // also matches "ext.".
            BOTargetGroup.UpdateUserTargetGroupAssignmentByRules(org.Mandator.Id, anna);
            Assert.Equal(new[] { externals }, org.TargetGroupsOf(anna));
            Assert.Empty(org.TargetGroupsOf(ben));
            // All three rules match anna, yet the count across them is 1.
            Assert.Equal(1, BOTargetGroup.GetCountOfTargetGroupAssignmentsByRules(rules.Select(r => r.Id.Value).ToList()));
        }
    }

    [Collection("Database")]
    public class OrganisationUnitTests
    {
        private readonly DatabaseFixture _db;

        public OrganisationUnitTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void UnitsFormATreeAndUsersAreAssignedToThem()
        {
            var org = new Organisation(_db, "Units");
            Guid head = org.CreateUnit("Head office", "HO");
            Guid finance = org.CreateUnit("Finance", "HO-F", head);
            Guid it = org.CreateUnit("IT", "HO-IT", head);
            Guid helpdesk = org.CreateUnit("Helpdesk", "HO-IT-H", it);
            int anna = _db.CreateUser(org.Mandator, "anna");
            int ben = _db.CreateUser(org.Mandator, "ben");

            // The returned 2 is the number of users assigned: anna and ben both go to helpdesk.
            Assert.Equal(2, BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { anna, ben },
                new Dictionary<Guid, OrganisationUnitPosition> { { helpdesk, OrganisationUnitPosition.Employee } }));
            // Afterwards anna's only unit is finance as Manager, as the lookup below shows, so her
            // helpdesk assignment does not survive this call.
            new BOUsersOrganisations().AssignOrgUnitsToUser(anna, new Dictionary<Guid, OrganisationUnitPosition> { { finance, OrganisationUnitPosition.Manager } },
                org.Admin.UserId, org.Mandator.Id, true);
            var unit = new OrganisationUnit(org.Mandator.Id, it);
            unit.LoadDataFromDatabase(org.Admin);
            unit.Title = "IT services";
            // The IT unit is loaded, renamed and saved. The reload below shows its parent is still
            // head.
            unit.SaveDataToDatabase(org.Admin);

            var top = new OrganisationUnit(org.Mandator.Id, head);
            top.LoadDataFromDatabase(org.Admin);
            // AllAssignedUsers counts down the whole subtree (anna in finance, ben in helpdesk),
            // giving 2.
            Assert.Equal(("Head office", "HO", true, 2), (top.Title, top.CodeKey, top.HasChildren, top.AllAssignedUsers));
            // Both sides are sorted, so only membership is compared. Helpdesk is a grandchild, so
            // AllChildNodes reaches below direct children.
            Assert.Equal(new[] { finance, helpdesk, it }.OrderBy(g => g), top.AllChildNodes.OrderBy(g => g));
            var reloaded = new OrganisationUnit(org.Mandator.Id, it);
            reloaded.LoadDataFromDatabase(org.Admin);
            // DirectAssignedUsers is 0 for IT because ben sits one level below it, in helpdesk.
            Assert.Equal(("IT services", head, 0), (reloaded.Title, reloaded.ParentNode, reloaded.DirectAssignedUsers));
            Assert.Equal(new Dictionary<Guid, OrganisationUnitPosition> { { finance, OrganisationUnitPosition.Manager } },
                new BOUsersOrganisations().GetAssignedOrgUnitsByRequestor(anna, org.Admin.UserId, org.Mandator.Id, true));
            Assert.Equal(new[] { helpdesk }, new BOUsersOrganisations().GetAssignedOrgUnitsByRequestor(ben, org.Admin.UserId, org.Mandator.Id, true).Keys);

            // ben taken out of his only unit: the mandator has no default unit (Guid.Empty), so he is left in none
            Assert.Equal(1, BOOrganisationUnits.RemoveUsersFromOrganisationUnits(new List<int> { ben }, new List<Guid> { helpdesk }, org.Mandator.DefaultOrganisationUnit));
            // A direct SQL count confirms no assignment row is left for ben.
            Assert.Equal(0L, Convert.ToInt64(_db.Server.Scalar($"SELECT COUNT(*) FROM tblUsersOrganisationUnits WHERE user_id = {ben}")));
        }

        [Fact]
        public void AUnitWithACodeKeyThatExistsIsNotSaved()
        {
            var org = new Organisation(_db, "UnitsTwice");
            org.CreateUnit("Warehouse", "WH");

            var second = new OrganisationUnit(org.Admin, Guid.Empty, org.Mandator.Id) { Title = "Second warehouse", CodeKey = "WH" };
            // A duplicate code key makes the save throw a plain Exception, and its message names
            // the key.
            var error = Assert.Throws<Exception>(() => second.SaveDataToDatabase(org.Admin));
            Assert.Contains("Duplicate CodeKey 'WH'", error.Message);
            // The first warehouse is still the mandator root's only child, so the failed save
            // added nothing.
            Assert.Single(BOOrganisationUnits.GetOrganisationUnitChildNodes(org.Mandator.Id, org.Mandator.Id).Rows);
        }

        [Fact]
        public void ManagersSeeTheirPartOfTheTreeAndUnitsAreDeletedWithWhatHangsOnThem()
        {
            var org = new Organisation(_db, "UnitTrees");
            Guid sales = org.CreateUnit("Sales", "S"), head = org.CreateUnit("Head office", "HO");
            Guid it = org.CreateUnit("IT", "HO-IT", head);
            Guid desk = org.CreateUnit("Helpdesk", "HO-IT-H", it);
            int anna = _db.CreateUser(org.Mandator, "anna", role: "Trainer");
            int ben = _db.CreateUser(org.Mandator, "ben");
            // Anna manages IT, and ben works in both helpdesk and sales, which sets up the
            // manager's restricted view below.
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { anna }, new Dictionary<Guid, OrganisationUnitPosition> { { it, OrganisationUnitPosition.Manager } });
            BOOrganisationUnits.AssignUsers2OrganisationUnits(new List<int> { ben }, new Dictionary<Guid, OrganisationUnitPosition> { { desk, OrganisationUnitPosition.Employee }, { sales, OrganisationUnitPosition.Employee } });
            AppUser manager = AppUser.Get(anna);
            Func<DataTable, string[]> titles = table => table.AsEnumerable().Select(r => (string)r["title"]).ToArray();

            // For the manager, the roots of the tree are the units she manages (IT), not the
            // mandator's top units.
            Assert.Equal(new[] { "IT" }, titles(BOOrganisationUnits.GetRootOrganisationUnitsForUser(manager, false)));
            Assert.Equal(new[] { "Helpdesk" }, titles(BOOrganisationUnits.GetDirectChildrenOrganisationUnitsForUserAndParent(manager, it)));
            // The lookup starts at a code key and returns that unit plus its sub-units.
            Assert.Equal(new[] { "HO-IT", "HO-IT-H" }, BOOrganisationUnits.GetOUAndAllActiveSubOUs(manager, "HO-IT").AsEnumerable().Select(r => (string)r["codeKey"]));
            // Expanding from helpdesk yields the unit itself, its ancestors, and the mandator id
            // at the top.
            Assert.Equal(new[] { head, it, desk, org.Mandator.Id }.OrderBy(g => g), BOOrganisationUnits.GetExpandedOuTreeValues(new List<Guid> { desk }).OrderBy(g => g));
            bool seesAll;
            // Seen by anna, ben's tree shows the path head → IT → helpdesk, with only helpdesk
            // marked as his. Sales is not shown, and seesAll comes back false.
            var tree = new BOUsersOrganisations().GetUserOrgUnitsAndPositionsTree(ben, anna, org.Mandator.Id, false, out seesAll);
            Assert.Equal(new[] { ("Head office", false), ("IT", false), ("Helpdesk", true) }, tree.Select(n => (n.Title, n.IsAssigned)));
            Assert.False(seesAll);
            Assert.Equal(new[] { "Helpdesk" }, new BOUsersOrganisations().GetUserVisibleOrgUnitsTitles(ben, anna, false));
            // Anna is in neither sales nor helpdesk (she is in IT), so she is returned as having
            // none of those units.
            Assert.Equal(new[] { anna }, BOOrganisationUnits.GetUsersWithoutOrganisationUnits(new List<int> { anna, ben }, new List<Guid> { sales, desk }));
            Assert.Equal(new[] { anna }, BOOrganisationUnits.CheckIfOrganisationUnitManager(new List<int> { anna, ben }, new List<Guid> { it }).AsEnumerable().Select(r => r.Field<int>("user_id")));

            var group = new TargetGroupModel { Title = "Head office staff" };
            group.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { head, Right.read } };
            group.Save(org.Admin);
            // Deleting head through the import path returns what depends on it: the group's read
            // permission. The unit is shown as its title followed by its code key in parentheses.
            var dependencies = new OrganisationUnit(org.Mandator.Id, head).DeleteOrganisationUnitOnImport(org.Admin).Value;
            Assert.Equal(new[] { (Veldabex.Core.Enums.Validation.OrganisationUnitDependencies.TargetGroupAuthorization, "Head office staff", "Head office (HO)") },
                dependencies.Select(d => (d.OrganisationUnitDependency, d.DependentItemTitle, d.OrganisationUnitTitleCodekey)));
            // IT is deleted physically. Afterwards the export holds only "S", so head, IT and
            // helpdesk are all gone. The group's unit permission has disappeared, anna is left in
            // no unit, and ben keeps sales.
            Assert.True(new OrganisationUnit(org.Mandator.Id, it).DeleteFromDatabasePhysical(org.Admin, EnumAction.ActDeleteOrganisationUnit));

            Assert.Equal(new[] { "S" }, BOOrganisationUnits.ExportOrganisationUnits(org.Mandator.Id).AsEnumerable().Select(r => (string)r["codekey"]));
            Assert.Empty(BOTargetGroup.GetAssignedOrganisationUnitsPermissions(group.Id.Value).Value);
            Assert.True(new BOUsersOrganisations().IsUserNotAssigned(anna));
            Assert.False(new BOUsersOrganisations().IsUserNotAssigned(ben));
        }

        [Fact]
        public void WhatDependsOnAUnitIsFoundBeforeAnImportDeletesIt()
        {
            var org = new Organisation(_db, "UnitDependencies");
            Guid head = org.CreateUnit("Head office", "HO"), it = org.CreateUnit("IT", "HO-IT", head), sales = org.CreateUnit("Sales", "S");
            var group = new TargetGroupModel { Title = "Head office staff" };
            group.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { head, Right.read } };
            group.Save(org.Admin);
            var item = new ItemModel { ItemType = ItemType.Document, Title = "House rules" };
            item.Authorization.OrganisationUnitsPermissions = new Dictionary<Guid, Right> { { it, Right.read } };
            item.Save(org.Admin);
            // a rule names the head office's code key in a node below its root
            var rule = new AssignmentRuleModel { Title = "Head office", IsEnabled = true };
            rule.RootQuery = new QueryTree(new List<UserCondition>(), Guid.NewGuid(), LogicOperator.OR);
            rule.RootQuery.AddChildNode(new List<UserCondition> { new UserCondition(Guid.NewGuid(), "codekey", FieldType.String, "=", "HO", null, null) }, Guid.NewGuid(), LogicOperator.AND);
            rule.TargetGroups.Add(new RuleTargetGroup(new List<TargetGroupCondition> { new TargetGroupCondition(Guid.NewGuid(), "Head office staff", null, null, null) }, Guid.NewGuid()));
            rule.Save(org.Admin);
            // mail template variants: one for the head office alone, one for it and IT
            Guid alone = Guid.NewGuid(), shared = Guid.NewGuid();
            // The mail template variants are linked to units with raw SQL: alone to head, shared
            // to head and IT.
            _db.Server.Execute($"INSERT INTO tblMailTemplateVariantOrgUnits (variant_id, organisationUnit_id) VALUES ('{alone}', '{head}'), ('{shared}', '{head}'), ('{shared}', '{it}')");
            var validator = new Veldabex.BizObjects.Model.ModelValidator.OrganisationUnitValidator();
            // The validator's dependency list is cast to int values and compared as ordered
            // arrays.
            Func<Guid, int[]> dependencies = unit => validator.GetDependencyListOnDeletion(new OrganisationUnit(org.Mandator.Id, unit)).Cast<int>().ToArray();

            // Head carries the group permission, the rule's code-key condition in a child node and
            // both variants. IT carries the item permission and the shared variant, while sales
            // has nothing attached and yields no values.
            Assert.Equal(new[] { 4, 8, 16, 64 }, dependencies(head));
            Assert.Equal(new[] { 2, 8 }, dependencies(it));
            Assert.Empty(dependencies(sales));
        }
    }
}
