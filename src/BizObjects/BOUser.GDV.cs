/*
 * Holds a user's single GDV flag, BDL, and keeps it in step with the database through a load and a
 * save stored procedure. The BDL setter raises a dirty flag only when the value really changes.
 * Loading assigns the field directly and clears the flag, and saving skips the database unless the
 * flag is set, clearing it after the call. UserId and HasChanged are excluded from view
 * comparisons, so two instances compare equal when their BDL values match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    public partial class BOUser
    {
        /// <summary>
        /// User data for the GDV (continuing education of insurance intermediaries, "gut beraten").
        /// </summary>
        public static class GDV
        {
            /// <summary>
            /// The GDV attributes of a user.
            /// </summary>
            [Serializable]
            public class UserAttributes
            {
                private readonly Guid _mandatorId;
                private int _userId;
                private bool _bdl;
                private bool _hasChanged;

                public UserAttributes(Guid mandatorId, int userId)
                {
                    _mandatorId = mandatorId;
                    _userId = userId;
                }

                [NotViewEquatable]
                public int UserId
                {
                    get { return _userId; }
                    set { _userId = value; }
                }

                [NotViewEquatable]
                public bool HasChanged
                {
                    get { return _hasChanged; }
                }

                /// <summary>
                /// The user is registered as education service provider (Bildungsdienstleister).
                /// </summary>
                public bool BDL
                {
                    get { return _bdl; }
                    set
                    {
                        // On a new instance, where BDL starts false, setting true counts as a
                        // change and a later save writes it. Setting false does not.
                        if (_bdl != value)
                            _hasChanged = true;
                        _bdl = value;
                    }
                }

                public void LoadDataFromDatabase()
                {
                    const string sp = "sp_GetUserGDVAttributes";
                    var parameters = new List<SqlParameter>
                    {
                        new SqlParameter("@user_id", SqlDbType.Int) { Value = _userId }
                    };

                    DataRow row = DbProcedures.GetFirstRow(sp, parameters);
                    // No row, no bdl column or a NULL value all read as false. Otherwise the value
                    // goes through Convert.ToBoolean.
                    _bdl = row != null && row.Table.Columns.Contains("bdl") && !row.IsNull("bdl") && Convert.ToBoolean(row["bdl"]);
                    _hasChanged = false;
                }

                /// <summary>
                /// Saves the attributes if they have changed (or were set on a new instance).
                /// </summary>
                public void SaveDataToDatabase(AppUser currentUser)
                {
                    if (!_hasChanged)
                        return;

                    const string sp = "sp_SaveUserGDVAttributes";
                    // The mandator is sent as given at construction, even when it is Guid.Empty. A
                    // null current user sends NULL as the acting user id.
                    var parameters = new List<SqlParameter>
                    {
                        new SqlParameter("@user_id", SqlDbType.Int) { Value = _userId },
                        new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = _mandatorId },
                        new SqlParameter("@bdl", SqlDbType.Bit) { Value = _bdl },
                        currentUser != null
                            ? new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUser.UserId }
                            : new SqlParameter("@current_user_id", SqlDbType.Int) { Value = DBNull.Value }
                    };

                    DbProcedures.Execute(sp, parameters);
                    _hasChanged = false;
                }
            }
        }
    }
}
