/*
 * Holds one address and contact record: its own Guid id, the owning user's int id and a contact
 * type, with every remaining field a free string.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Core.API
{
	public class ApiUserContact
	{
		public Guid Id { get; set; }
		public int UserId { get; set; }
		public ApiUserContactType ContactType { get; set; }
		public String Country { get; set; }
		public String ZipCode { get; set; }
		public String Town { get; set; }
		public String StreetName { get; set; }
		public String StreetNumber { get; set; }
		public String Phone { get; set; }
		public String Mobile { get; set; }
		public String Email { get; set; }
		public String LockBox { get; set; }
	}
}
