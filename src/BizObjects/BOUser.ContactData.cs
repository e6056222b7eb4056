/*
 * Holds one address of a user, business or personal by contact type, and loads it from and saves
 * it to the database through stored procedures. The address setters raise a dirty flag only when a
 * value really changes. Loading fills the fields directly and clears the flag. Saving writes
 * nothing unless the flag is set and clears it afterwards. UserId and HasChanged are marked
 * NotViewEquatable, so view comparisons look only at the address itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects
{
    public partial class BOUser
    {
        /// <summary>
        /// Business or personal address data of a user.
        /// </summary>
        [Serializable]
        public class ContactData
        {
            /// <summary>
            /// Fixed at construction. Guid.Empty is accepted here and replaced by the current
            /// user's mandator when saving.
            /// </summary>
            private readonly Guid _mandatorId;
            private readonly ContactType _contactType;
            private int _userId;
            /// <summary>
            /// Set by the setters, cleared by LoadDataFromDatabase and after Execute returns in
            /// SaveDataToDatabase. If Execute throws, the flag stays set.
            /// </summary>
            private bool _hasChanged;

            private string _street;
            private string _number;
            private string _zipCode;
            private string _town;
            private Country? _countryValue;
            private string _phone;
            private string _mobile;
            private string _eMail;

            public ContactData(Guid mandatorId, int userId, ContactType contactType)
            {
                _mandatorId = mandatorId;
                _userId = userId;
                _contactType = contactType;
            }

            [NotViewEquatable]
            public int UserId
            {
                get { return _userId; }
                // Changing the id does not mark the data changed, so a save still writes only if
                // an address field changed.
                set { _userId = value; }
            }

            [NotViewEquatable]
            public bool HasChanged
            {
                get { return _hasChanged; }
            }

            public string Street
            {
                get { return _street; }
                set { _street = Track(value, _street); }
            }

            public string Number
            {
                get { return _number; }
                set { _number = Track(value, _number); }
            }

            public string ZipCode
            {
                get { return _zipCode; }
                set { _zipCode = Track(value, _zipCode); }
            }

            public string Town
            {
                get { return _town; }
                set { _town = Track(value, _town); }
            }

            public Country? CountryValue
            {
                get { return _countryValue; }
                set
                {
                    // Null to a country, a country to null and one country to another all count as
                    // a change. Setting the same value leaves the flag as it was.
                    if (_countryValue != value)
                        _hasChanged = true;
                    _countryValue = value;
                }
            }

            public string Phone
            {
                get { return _phone; }
                set { _phone = Track(value, _phone); }
            }

            public string Mobile
            {
                get { return _mobile; }
                set { _mobile = Track(value, _mobile); }
            }

            public string EMail
            {
                get { return _eMail; }
                set { _eMail = Track(value, _eMail); }
            }

            /// <summary>
            /// Reads the address of the user (empty if the user has none).
            /// </summary>
            public void LoadDataFromDatabase()
            {
                const string sp = "sp_GetUserContactData";
                var parameters = new List<SqlParameter>
                {
                    new SqlParameter("@user_id", SqlDbType.Int) { Value = _userId },
                    new SqlParameter("@contactType", SqlDbType.Int) { Value = (int)_contactType }
                };

                // With no row returned, GetString yields null for every column, so all fields end
                // up null and the country unset.
                DataRow row = DbProcedures.GetFirstRow(sp, parameters);
                _street = GetString(row, "street");
                _number = GetString(row, "number");
                _zipCode = GetString(row, "zipCode");
                _town = GetString(row, "town");
                _phone = GetString(row, "phone");
                _mobile = GetString(row, "mobile");
                _eMail = GetString(row, "email");
                string country = GetString(row, "country");
                Country parsed;
                // Parsing ignores case. Empty or unparsable country text leaves the country null
                // instead of failing the load.
                _countryValue = !string.IsNullOrEmpty(country) && Enum.TryParse(country, true, out parsed) ? parsed : (Country?)null;
                // The fields above were assigned directly, bypassing Track, so the freshly loaded
                // state counts as unchanged.
                _hasChanged = false;
            }

            /// <summary>
            /// Saves the address if it has changed.
            /// </summary>
            public void SaveDataToDatabase(AppUser currentUser)
            {
                // Nothing is sent when no setter changed a value since construction, the last load
                // or the last save.
                if (!_hasChanged)
                    return;

                const string sp = "sp_SaveUserContactData";
                // Null fields go to the database as NULL. The country is sent as its enum name,
                // the text LoadDataFromDatabase parses back.
                var parameters = new List<SqlParameter>
                {
                    new SqlParameter("@user_id", SqlDbType.Int) { Value = _userId },
                    // a new user's address was made before its mandator was known: the mandator it is saved in
                    new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = _mandatorId == Guid.Empty && currentUser != null ? currentUser.MandantId : _mandatorId },
                    new SqlParameter("@contactType", SqlDbType.Int) { Value = (int)_contactType },
                    new SqlParameter("@street", SqlDbType.NVarChar) { Value = (object)_street ?? DBNull.Value },
                    new SqlParameter("@number", SqlDbType.NVarChar) { Value = (object)_number ?? DBNull.Value },
                    new SqlParameter("@zipCode", SqlDbType.NVarChar) { Value = (object)_zipCode ?? DBNull.Value },
                    new SqlParameter("@town", SqlDbType.NVarChar) { Value = (object)_town ?? DBNull.Value },
                    new SqlParameter("@country", SqlDbType.NVarChar) { Value = _countryValue.HasValue ? (object)_countryValue.Value.ToString() : DBNull.Value },
                    new SqlParameter("@phone", SqlDbType.NVarChar) { Value = (object)_phone ?? DBNull.Value },
                    new SqlParameter("@mobile", SqlDbType.NVarChar) { Value = (object)_mobile ?? DBNull.Value },
                    new SqlParameter("@email", SqlDbType.NVarChar) { Value = (object)_eMail ?? DBNull.Value },
                    currentUser != null
                        ? new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUser.UserId }
                        : new SqlParameter("@current_user_id", SqlDbType.Int) { Value = DBNull.Value }
                };

                DbProcedures.Execute(sp, parameters);
                // Reached only if Execute returns without throwing.
                _hasChanged = false;
            }

            private string Track(string newValue, string oldValue)
            {
                // Ordinal comparison in which null and empty differ. Setting "" on a null field,
                // or null on an empty one, marks the data changed.
                if (!string.Equals(newValue, oldValue))
                    _hasChanged = true;
                return newValue;
            }

            private static string GetString(DataRow row, string column)
            {
                // A missing row, a missing column or a database NULL gives null. Any other value
                // is converted with ToString.
                return row != null && row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column].ToString() : null;
            }
        }
    }
}
