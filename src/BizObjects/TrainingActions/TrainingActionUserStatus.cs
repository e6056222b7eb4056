/*
 * Describes one selected user's row. Its ColumnName values match the columns that
 * TrainingActionContext.SelectedUsers reads, and ConvertToDataTable uses them to name the table's
 * columns.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
	[ComVisible(true)]
	public class TrainingActionUserStatus
	{
		[ColumnName("user_id")] public int UserId { get; set; }

		[ColumnName("email")] public string Email { get; set; }

		[ColumnName("logon")] public string Logon { get; set; }

		[ColumnName("firstname")] public string FirstName { get; set; }

		[ColumnName("lastname")] public string LastName { get; set; }

		[ColumnName("phone")] public string Phone { get; set; }

		[ColumnName("statusCode")] public string StatusCode { get; set; }

		[ColumnName("certificate_id")] public Guid? CertificateId { get; set; }

		[ColumnName("mandator_id")] public Guid MandatorId { get; set; }

		[ColumnName("Language_ID")] public int LanguageId { get; set; }

		[ColumnName("bookingOrganisationUnit_id")]
		public Guid? BookingOrganisationUnitId { get; set; }

		/// <summary>
		/// Matches the column name with case-sensitive equality. It returns null when no property
		/// matches or its value is null. SingleOrDefault throws if two properties share a name. A
		/// property without the attribute would throw NullReferenceException here.
		/// </summary>
		public string GetValueOfColumnProperty(string columnName)
		{
			return this.GetType().GetProperties()
				.Where(p => ((ColumnNameAttribute)(p.GetCustomAttribute(typeof(ColumnNameAttribute)))).CustomName == columnName)
				.Select(p => p.GetValue(this)?.ToString()).SingleOrDefault();
		}
	}
}
