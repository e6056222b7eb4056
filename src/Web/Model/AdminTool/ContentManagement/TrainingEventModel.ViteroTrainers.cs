/*
 * Brings the instructors of a virtual classroom lesson in line with the trainers assigned to this
 * training event. Local trainers with a linked user row are matched against the lesson's
 * instructors by the user's vitero_id. Instructors with no matching trainer are removed first,
 * then trainers with no matching instructor are assigned as new instructors.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Veldabex.BizObjects;
using Veldabex.BizObjects.VirtualClassRoom;
namespace Veldabex.Web.Model.AdminTool.ContentManagement {
    public partial class TrainingEventModel : ItemModel, System.ICloneable, Veldabex.BizObjects.Authorization.IRelatedAuthorization, Veldabex.BizObjects.Authorization.IAuthorized {
        private async System.Threading.Tasks.Task SyncViteroTrainers(string virtualClassRoomIdentifier) {
            // Keeps only trainers that have both a master-data trainer id and a user_id, paired
            // with their user row. The query is lazy, so it runs again each time it is enumerated
            // below.
            var currentVeldabexTrainers = BOTrainers.SelectForOptimizedUpload(Identifier).AsEnumerable()
                .Where(x => !x.IsNull("MasterData_TrainerDataID"))
                .Select(x => x.Field<Guid>("MasterData_TrainerDataID"))
                .Select(trainerId => new {
                    trainerId,
                    trainerRow = BOTrainers.Select(trainerId)
                })
                .Where(a => !a.trainerRow.IsNull("user_id"))
                .Select(a => new {
                    a.trainerId,
                    trainerUserRow = BOUser.Select((int)a.trainerRow["user_id"])
                });

            var client = new HttpClient();
            var currentViteroTrainers =
                (await ViteroApi.Lookup(client, virtualClassRoomIdentifier)).Where(virtualUser =>
                    virtualUser.UserRoleType == VirtualClassRoomUserRoleType.instructor);

            // An instructor is removed when no trainer's vitero_id equals its UserID. For example,
            // with trainer vitero_ids "42" and lesson instructors "42" and "7", only "7" is
            // removed.
            var viteroTrainersToDelete = currentViteroTrainers.Where(current => !currentVeldabexTrainers.Any(
                trainer => !trainer.trainerUserRow.IsNull("vitero_id") && trainer.trainerUserRow["vitero_id"].ToString() == current.UserID));

            // A trainer is added when it has no vitero_id, when intUserCn is null, or when no
            // instructor's UserID equals its vitero_id.
            var veldabexTrainersToAdd = currentVeldabexTrainers.Where(veldabexTrainer =>
                veldabexTrainer.trainerUserRow.IsNull("vitero_id") || !currentViteroTrainers.Any(viteroTrainer =>
                    veldabexTrainer.trainerUserRow != null && !veldabexTrainer.trainerUserRow.IsNull("intUserCn") &&
                    veldabexTrainer.trainerUserRow["vitero_id"].ToString() == viteroTrainer.UserID));

            foreach (var viteroTrainer in viteroTrainersToDelete) {
                await ViteroApi.RemoveParticipantFromLesson(new HttpClient(), virtualClassRoomIdentifier,
                    viteroTrainer.UserID);
            }

            foreach (var veldabexTrainer in veldabexTrainersToAdd) {
                // The new instructor's UserID is taken from intUserCn, not from vitero_id. The
                // password is the customer email followed by a generated password.
                var user = new VirtualClassRoomUser(virtualClassRoomIdentifier, VirtualClassRoomUserRoleType.instructor) {
                                UserCustomerNumber = veldabexTrainer.trainerUserRow.Field<int>("int_customer_customerNumber").ToString(),
                                UserID = veldabexTrainer.trainerUserRow.Field<int>("intUserCn").ToString(),
                                UserName = veldabexTrainer.trainerUserRow.Field<string>("strUserFullName"),
                                UserPassword = veldabexTrainer.trainerUserRow["MasterData_CustomerEmail"] + PasswordHelper.GeneratePassword()
                            };
                await ViteroApi.AssignUser(new HttpClient(), user);
            }
        }
    }
}
