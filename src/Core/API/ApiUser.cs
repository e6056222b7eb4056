/*
 * Carries one user record through the API as a flat set of settable properties: login and identity
 * data, organisational fields, account state, two contact blocks and reminder switches. Custom
 * attributes live in a dictionary that the object creates for itself, so callers fill it rather
 * than replace it. The audit fields and the full name at the end have private setters, so code
 * outside the class can read them but never assign them.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Core.API
{
	public class ApiUser
	{
    public string Logon { get; set; }
		public int UserId { get; set; }
		public string LastName { get; set; }
		public string FirstName { get; set; }
		public string Password { get; set; }
		public string PasswordQuestion { get; set; }
		public string PasswordAnswer { get; set; }
		public Guid MandatorId { get; set; }
		public int LanguageId { get; set; }
		public int SecurityId { get; set; }
		public int? ViewDoorpage { get; set; }
		public string Title { get; set; }
		public string Division { get; set; }
		public string Office { get; set; }
    public string CompanyAD { get; set; }
    public int? ImporterId { get; set; }
    public string BusinessUnit { get; set; }
		public DateTime? PasswordChanged { get; set; }
		public byte Blocked { get; set; }
		public DateTime? AccountExpiresOn { get; set; }
		public int Gender { get; set; }
		public DateTime? Birthday { get; set; }
		public string EmployeeId { get; set; }
    public string RegisterNumber { get; set; }
		public string SsoId { get; set; }
    public string Region { get; set; }

    public int UserType { get; set; }
    public int UserStatus { get; set; }
    public DateTime? UserStatusStart { get; set; }

    /// <summary>
    /// Both contact blocks start as null and nothing here creates them, so a reader must check each
    /// one before using it.
    /// </summary>
    public ApiUserContact BusinessContact { get; set; }
    public ApiUserContact PersonalContact { get; set; }

    /// <summary>
    /// Created together with the object, so CustomAttributes is never null on a freshly built user;
    /// int keys map to string values.
    /// </summary>
    private Dictionary<int, string> _customAttributes = new Dictionary<int, string>();
		/// <summary>
		/// Getter only: the dictionary instance cannot be swapped out, but any holder of the object
		/// can add, change or remove its entries.
		/// </summary>
		public Dictionary<int, string> CustomAttributes { get { return this._customAttributes; } }

    #region ShowDocuments Related Reminder Items

    public bool RemindAppointment { get; set; }
    public int RemindAppointmentBefore { get; set; }
    public bool RemindForumASAP { get; set; }
    public bool RemindForumDaily { get; set; }
    public bool RemindNews { get; set; }
    public bool RemindDataExchangeASAP { get; set; }
    public bool RemindDataExchangeDaily { get; set; }
    #endregion

    #region Helper Properties
    /// <summary>
    /// Date and Time of record creation.
    /// </summary>
    public DateTime? Created { get; private set; }

    /// <summary>
    /// Who created the record?
    /// </summary>
    public int? CreatedByUserId { get; private set; }

    /// <summary>
    /// Date and Time of last modification.
    /// </summary>
    public DateTime? Modified { get; private set; }

    /// <summary>
    /// Who modified the record last?
    /// </summary>
    public int? ModifiedByUserId { get; private set; }

    /// <summary>
    /// Given name and family name combined.
    /// </summary>
    public string FullUserName { get; private set; }
    #endregion
	}
}
