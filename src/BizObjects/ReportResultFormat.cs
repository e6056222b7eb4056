/*
 * Holds one result format a report offers, with its id and sort order, all set once by the
 * constructor.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// A result format of a report (sp_GetReportFormatList).
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class ReportResultFormat
	{
		public ReportResultFormat(Guid id, BOReports.ResultFormat format, int sortOrder)
		{
			Id = id;
			Format = format;
			SortOrder = sortOrder;
		}

		public Guid Id { get; private set; }

		public BOReports.ResultFormat Format { get; private set; }

		/// <summary>
		/// Taken as given: the class neither checks nor sorts by this value.
		/// </summary>
		public int SortOrder { get; private set; }
	}
}
