/*
 * Reads and writes contact records through stored procedures and defines the nested Contact value
 * type those calls carry. Two data-access styles are mixed: the DbAccess methods build
 * SqlParameter lists, throw DatabaseException when the procedure's return code is not OK and close
 * the connection in a finally block, while the Dapper methods open their own connection and report
 * failures as a Result instead of throwing. The Veldabex methods follow the same create, update,
 * list, delete and move pattern for contacts kept per mandator. ContactInfoToDataTable turns a
 * list of Contact objects into a DataTable with a fixed column layout for callers that need
 * tabular data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using log4net;
using Veldabex.DataAccess;
using WELRODOR.Utils;
using Veldabex.Core;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Summary description for BOContacts.
    /// </summary>
    [System.Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOContacts
    {
        /// <summary>
        /// Used by the Result-returning methods and GetContactOfTopicArea, which log SQL failures
        /// here instead of throwing.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOContacts));

        /// <summary>
        /// Mutable serializable contact data; Equals and GetHashCode compare all six properties, so
        /// two instances with the same values are treated as equal.
        /// </summary>
        [Serializable]
        public class Contact
        {
            public Guid? Id { get; set; }
            [NotViewEquatable]
            public Guid? Foto_file_id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Email { get; set; }
            public string TelephoneNumber { get; set; }

            public Contact() { }

            /// <summary>
            /// Copies every property from the given contact; passing null throws
            /// NullReferenceException when the first property is read.
            /// </summary>
            public Contact(Contact contact)
            {
                Id = contact.Id == null ? null : contact.Id;
                Foto_file_id = contact.Foto_file_id == null ? null : contact.Foto_file_id;
                Name = contact.Name;
                Description = contact.Description;
                Email = contact.Email;
                TelephoneNumber = contact.TelephoneNumber;
            }

            /// <summary>
            /// Id is not checked, so a contact that has an Id but no photo, name, description,
            /// phone or email counts as empty; a Foto_file_id of Guid.Empty counts as no photo.
            /// </summary>
            public static bool IsNullOrEmpty(Contact contact)
            {
                return
                    contact == null ||
                    ((contact.Foto_file_id == null || contact.Foto_file_id == Guid.Empty) &&
                    String.IsNullOrEmpty(contact.Name) &&
                    String.IsNullOrEmpty(contact.Description) &&
                    String.IsNullOrEmpty(contact.TelephoneNumber) &&
                    String.IsNullOrEmpty(contact.Email));
            }

            public override bool Equals(object obj)
            {
                // Comparing the runtime types means an instance of a derived class never equals a
                // plain Contact, even when every field matches.
                if (obj == null || !this.GetType().Equals(obj.GetType()))
                {
                    return false;
                }

                Contact other = ((Contact)obj);

                // Id uses Nullable equality, so two null Ids compare equal; the photo id and the
                // strings go through the ValueEquality helpers.
                return
                    this.Id.Equals(other.Id) &&
                    ValueEquality.AreNullableGuidsEqual(this.Foto_file_id, other.Foto_file_id) &&
                    ValueEquality.AreStringsEqual(this.Name, other.Name) &&
                    ValueEquality.AreStringsEqual(this.Description, other.Description) &&
                    ValueEquality.AreStringsEqual(this.Email, other.Email) &&
                    ValueEquality.AreStringsEqual(this.TelephoneNumber, other.TelephoneNumber);
            }

            public override int GetHashCode()
            {
                // Null strings are hashed as the empty string and a null Guid? hashes to 0, so no
                // property can throw while the hash is built.
                return HashUtilities.CombineHashCodes
                (
                    this.Id.GetHashCode(),
                    this.Foto_file_id.GetHashCode(),
                    (this.Name ?? string.Empty).GetHashCode(),
                    (this.Description ?? string.Empty).GetHashCode(),
                    (this.Email ?? string.Empty).GetHashCode(),
                    (this.TelephoneNumber ?? string.Empty).GetHashCode()
                );
            }
        }

        /// <summary>
        /// Create a contact
        /// </summary>
        /// <param name="mandatorId"></param>
        /// <param name="contact">Contact information</param>
        /// <param name="itemId">(Optional) Id of item which the contact belongs to</param>
        /// <param name="topicAreaId">(Optional) Id of topicarea which the contact belongs to</param>
        /// <returns>Id of created contact</returns>
        public static Guid CreateContact(Guid mandatorId, Contact contact, Guid? itemId = null, Guid? topicAreaId = null)
        {
            string spCreateContactName = "sp_CreateContact";
            // The id is generated here rather than by the database, so it can be returned after
            // the call without reading anything back.
            Guid contactId = Guid.NewGuid();

            // Parameter list
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@id", contactId));
            spParams.Add(new SqlParameter("@mandator_id", mandatorId));
            spParams.Add(new SqlParameter("@name", contact.Name));
            spParams.Add(new SqlParameter("@description", contact.Description));
            spParams.Add(new SqlParameter("@telephoneNumber", contact.TelephoneNumber));
            spParams.Add(new SqlParameter("@email", contact.Email));
            // The photo parameter is left out entirely when there is no real photo id, rather than
            // being sent as null or Guid.Empty.
            if (contact.Foto_file_id != null && contact.Foto_file_id != Guid.Empty)
            {
                spParams.Add(new SqlParameter("@foto_file_id", contact.Foto_file_id));
            }
            // The optional links are sent only when supplied; the cast unwraps the nullable so the
            // parameter carries a plain Guid.
            if (itemId != null)
            {
                spParams.Add(new SqlParameter("@item_id", (Guid)itemId));
            }
            if (topicAreaId != null)
            {
                spParams.Add(new SqlParameter("@topicArea_id", (Guid)topicAreaId));
            }

            // Do it

            DbAccess db = new DbAccess();
            try
            {
                int iRet = db.Execute(spCreateContactName, spParams);
                // Any return code other than OK throws; the finally block still closes the
                // connection, and the new id is returned only after success.
                if (iRet != (int)SP_RETURN_VALUE.OK)
                {
                    throw new Exceptions.DatabaseException("sp_CreateContact", iRet);
                }
                return contactId;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Update contactinfo.
        /// </summary>
        /// <param name="id">Contact id</param>
        /// <param name="contact">Contact information</param>
        public static void UpdateContact(Guid id, Contact contact)
        {
            // Parameter list
            List<SqlParameter> spParams = new List<SqlParameter>();
            // No mandator is sent on update; the contact is found by id alone.
            spParams.Add(new SqlParameter("@id", id));
            spParams.Add(new SqlParameter("@name", contact.Name));
            spParams.Add(new SqlParameter("@description", contact.Description));
            spParams.Add(new SqlParameter("@telephoneNumber", contact.TelephoneNumber));
            spParams.Add(new SqlParameter("@email", contact.Email));
            // Same photo rule as CreateContact: an empty or missing photo id leaves the parameter
            // out.
            if (contact.Foto_file_id != null && contact.Foto_file_id != Guid.Empty)
            {
                spParams.Add(new SqlParameter("@foto_file_id", contact.Foto_file_id));
            }

            // Do it

            DbAccess db = new DbAccess();
            try
            {
                int iRet = db.Execute("sp_UpdateContact", spParams);
                if (iRet != (int)SP_RETURN_VALUE.OK)
                {
                    throw new Exceptions.DatabaseException("sp_UpdateContact", iRet);
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Retrieves the information of a contact.
        /// </summary>
        /// <param name="contactId">The ID of the contact</param>
        /// <returns>A result object that will show a contact or a failure showing what went wrong.</returns>
        public static Result<Contact> GetContactInfo(Guid? contactId)
        {
            // Null or empty ids are rejected with a Fail result before any connection is opened.
            if (contactId == null || contactId == Guid.Empty)
            {
                return Result.Fail<Contact>("Can't return contact information for null or empty resource Id.");
            }

            string sqlQuery = "sp_GetContactInfo";

            using (var conn = Veldabex.DataAccess.Database.CreateConnection())
            {
                // Open sits outside the try, so a connection failure throws instead of becoming a
                // Fail result; the using block disposes the connection either way.
                conn.Open();
                try
                {
                   // Dapper maps the procedure's result columns to Contact properties by name.
                   List<Contact> results = conn.Query<Contact>(
                        sql: sqlQuery, param: new { id = contactId }, commandTimeout:Database.CommandTimeout, commandType:CommandType.StoredProcedure).ToList();

                    if (results.Count() > 0)
                    {
                        // If the procedure returns several rows, only the first is used.
                        return Result.Ok(results.FirstOrDefault());
                    }

                    // An empty result set is reported as a failure that names the requested id.
                    return Result.Fail<Contact>(String.Format("No contact found with id: '{0}'", contactId.ToString()));
                }
                catch (SqlException e)
                {
                    // Only SqlException is caught; the detail goes to the log, and the returned
                    // message names just the procedure.
                    string msg = String.Format("SQL Exception occurred when executing '{0}'", sqlQuery);
                    log.Error(msg, e);

                    return Result.Fail<Contact>(msg);
                }
            }
        }
        
        /// <summary>
        /// Returns the contact row linked to a topic area, or null when there is not exactly one
        /// row; zero or several rows both give null.
        /// </summary>
        public static DataRow GetContactOfTopicArea( Guid topicAreaId )
        {
            string sp_name = "sp_GetContactOfTopicArea";

            List<SqlParameter> spParams = new List<SqlParameter>()
            {
                new SqlParameter("@topicArea_id", topicAreaId)
            };

            try
            {
                using( DbAccess dbAccess = new DbAccess() )
                {
                    DataTable contact = dbAccess.GetDataSetRows( sp_name, spParams ).Tables[ 0 ];
                    if( contact != null && contact.Rows.Count == 1 )
                    {
                        return contact.Rows[ 0 ];
                    }
                }
            }
            catch(Exception ex )
            {
                string msg = String.Format( "SQL Exception occurred when executing '{0}'", sp_name );
                log.Error( msg, ex );
            }

            return null;
        }

        /// <summary>
        /// Duplicates contact.
        /// </summary>
        /// <param name="contactIdToDuplicate">Id of the contact to duplicate.</param>
        public static Result<System.Guid> DuplicateContact(Guid contactIdToDuplicate)
        {
            // The id is non-nullable, so Guid.Empty is the only input rejected before the database
            // call.
            if (contactIdToDuplicate == Guid.Empty)
            {
                return Result.Fail<Guid>("Can't duplicate a contact with an ID == Guid.Empty");
            }
            
            string sqlQuery = "sp_DuplicateContact";

            using (var conn = Veldabex.DataAccess.Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    var dynParams = new DynamicParameters(new { id = contactIdToDuplicate });
                    string outParamName = "@duplicate_id";
                    // The procedure creates the copy and reports its id through this output
                    // parameter, which is read once Execute has returned.
                    dynParams.Add(outParamName, direction: ParameterDirection.Output, dbType: DbType.Guid);

                    conn.Execute(sql: sqlQuery, param: dynParams, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                    return Result.Ok(dynParams.Get<Guid>(outParamName));
                }
                catch (SqlException e)
                {
                    string msg = String.Format("SQL Exception occurred when executing '{0}'", sqlQuery);
                    log.Error(msg, e);

                    return Result.Fail<Guid>(msg);
                }
            }
        }

        /// <summary>
        /// Builds a table in the column layout listed below from a list of contacts.
        /// </summary>
        public static DataTable ContactInfoToDataTable(List<Contact> contactInfo)
        {
            DataTable contactTable = new DataTable();
            contactTable.Columns.Add("name", typeof(string));
            // The competence and function columns are never filled below, so every row holds
            // DBNull in them.
            contactTable.Columns.Add("competence", typeof(string)); // Competence is No longer in use, still being used by SP.
            contactTable.Columns.Add("function", typeof(string));   // Function is No longer in use, still being used by SP.
            contactTable.Columns.Add("telephoneNumber", typeof(string));
            contactTable.Columns.Add("email", typeof(string));
            contactTable.Columns.Add("foto_file_id", typeof(string));
            contactTable.Columns.Add("description", typeof(string));

            // The columns are added before this check, so a null list still yields an empty table
            // with the full schema.
            if (contactInfo == null) return contactTable;

            foreach(var contact in contactInfo)
            {
                var row = contactTable.NewRow();
                row[ "name"] = contact.Name;
                row[ "telephoneNumber"] = contact.TelephoneNumber;
                row[ "email"] = contact.Email;
                // The photo id is stored as text, using an empty string when the contact has no
                // photo.
                row[ "foto_file_id"] = contact.Foto_file_id.HasValue ? contact.Foto_file_id.Value.ToString() : string.Empty;
                row[ "description"] = contact.Description;
                contactTable.Rows.Add(row);
            }

            return contactTable;
        }


        /// <summary>
        /// Creates a contact in the Veldabex list for a mandator, using the given id or a new one.
        /// </summary>
        public static void CreateVeldabexContact(Guid mandatorId, Guid veldabexContactId, Contact contact)
        {
            // An empty id is replaced with a new one, but the method returns nothing, so callers
            // who need the id afterwards must pass one in.
            if (veldabexContactId == Guid.Empty)
                veldabexContactId = Guid.NewGuid();

            // Parameter list
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@id", veldabexContactId));
            spParams.Add(new SqlParameter("@mandator_id", mandatorId));
            spParams.Add(new SqlParameter("@name", contact.Name));
            spParams.Add(new SqlParameter("@description", contact.Description));
            spParams.Add(new SqlParameter("@telephoneNumber", contact.TelephoneNumber));
            spParams.Add(new SqlParameter("@email", contact.Email));
            if (contact.Foto_file_id != null && contact.Foto_file_id != Guid.Empty)
            {
                spParams.Add(new SqlParameter("@foto_file_id", contact.Foto_file_id));
            }

            // Do it

            DbAccess db = new DbAccess();
            try
            {
                int iRet = db.Execute("sp_CreateVeldabexContact", spParams);
                if (iRet != (int)SP_RETURN_VALUE.OK)
                {
                    throw new Exceptions.DatabaseException("sp_CreateVeldabexContact", iRet);
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }



        public static void UpdateVeldabexContact(Guid veldabexContactId, Guid contactId, Contact contact)
        {
            // Parameter list
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@id", contactId));
            spParams.Add(new SqlParameter("@name", contact.Name));
            spParams.Add(new SqlParameter("@description", contact.Description));
            spParams.Add(new SqlParameter("@telephoneNumber", contact.TelephoneNumber));
            spParams.Add(new SqlParameter("@email", contact.Email));
            if (contact.Foto_file_id != null && contact.Foto_file_id != Guid.Empty)
            {
                spParams.Add(new SqlParameter("@foto_file_id", contact.Foto_file_id));
            }

            // Do it

            DbAccess db = new DbAccess();
            try
            {
                int iRet = db.Execute("sp_UpdateContact", spParams);
                if (iRet != (int)SP_RETURN_VALUE.OK)
                {
                    throw new Exceptions.DatabaseException("sp_UpdateContact", iRet);
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }



        /// <summary>
        /// Returns the mandator's Veldabex contacts as the first table of the result set.
        /// </summary>
        public static DataTable GetVeldabexContacts(Guid mandatorId)
        {
            DbAccess db = new DbAccess();
            try
            {
                List<SqlParameter> spParams = new List<SqlParameter>();
                spParams.Add(new SqlParameter("@mandator_id", mandatorId));

                // The procedure's return code is not read here; a DataSet with no tables makes
                // Tables[0] throw IndexOutOfRangeException.
                DataSet ds = db.GetDataSetRows("sp_GetVeldabexContacts", spParams);
                return ds.Tables[ 0 ];
            }
            finally
            {
                db.CloseConnection();
            }
        }


        public static void DeleteVeldabexContactPhysical(Guid id)
        {
            DbAccess db = new DbAccess();
            
            // Parameter list
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@id", id));

            try
            {
                // Any return code other than OK throws a DatabaseException, and the connection is
                // still closed in finally.
                int iRet = db.Execute("sp_DeleteVeldabexContactPhysical", spParams);
                if (iRet != (int)SP_RETURN_VALUE.OK)
                {
                    throw new Exceptions.DatabaseException("sp_DeleteVeldabexContactPhysical", iRet);
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }



        /// <summary>
        /// Moves a Veldabex contact within the mandator's list, passing direction to the procedure
        /// as a plain int.
        /// </summary>
        public static void MoveVeldabexContact(Guid contact_id, Guid mandator_id, int direction)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@id", contact_id));
            spParams.Add(new SqlParameter("@mandator_id", mandator_id));
            spParams.Add(new SqlParameter("@direction", direction));

            DbAccess db = null;
            try
            {
                // DbAccess is created inside the try, so the finally block checks for null in case
                // the constructor throws.
                db = new DbAccess();
                // The return code from Execute is ignored, so only exceptions from the call reach
                // the caller.
                db.Execute("sp_MoveVeldabexContact", spParams);
            }
            finally
            {
                if (db != null)
                    db.CloseConnection();
            }

        }
    }
}
