/*
 * Plain settable data of an external item: id, version, optional start and end dates, descriptive
 * texts and an optional category id.
 */
using System;

namespace Veldabex.Core.DTO
{
	public class ExternalItem
	{
		public Guid Id { get; set; }
		public int Version { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public string Target { get; set; }
		public string Organizer { get; set; }
		public string CourseUnits { get; set; }
		public string Location { get; set; }
		public Guid? ExternalItemCategoryId { get; set; }
	}
}
