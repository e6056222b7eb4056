/*
 * Fills the certification tab's properties from one item row read for a user and version. The
 * certificate and assigned date are always copied; recertification fields are filled only when the
 * user is not excluded, and which ones depends on the certification type. For fixed-interval items
 * of certain item types with an expiration date and an alert override, a processing period string
 * is built that runs from the alert date to the expiration date.
 */
using WELRODOR.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data;
using Veldabex.Core.Properties;
using Veldabex.Web.UI.ViewModel.Tabs;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ViewModelManager
{
	[ComVisible(true)]
	public static class LoadCertificationItemProperties
	{
		public static void Load(Guid id, int userId, int? version, CertificationItemInfoTab.Properties props, string shortDateFormat, bool calendarYearlyRecertificationActive = true)
		{
			DataRow drItem = BOItems.ItemInfoCertification(id, version, userId);

			if (drItem != null)
			{
				// GetGuidNullable turns DBNull into no value, so the label check below runs only
				// when a certificate id exists.
				props.CertificateId.SetValue(CommonHelper.GetGuidNullable(drItem[Columns.CERTIFICATE]));
				if (props.CertificateId.HasValue)
				{
					if (props.CertificateId.Value != Guid.Empty)
					{
						props.CertificateId.Label = new PropertyValue<Guid?, Guid>.Resources("CertificatePossible");// Certificate available
					}
				}

				props.AssignedDate.SetValue(CommonHelper.GetDate(drItem[Columns.ASSIGNEDDATE]));

				// When the user is excluded, IsExcludedFromRecertification is not assigned here
				// and no recertification field is filled.
				if (!BOItems.IsUserExcludedFromRecertification(id, userId))
				{
					props.IsExcludedFromRecertification = false;

					if (drItem[Columns.CERTIFICATIONTYPE] != DBNull.Value)
					{
						// Leaves the existing CertificationType in place when the column is
						// DBNull.
						props.CertificationType = (CertificationType)drItem[Columns.CERTIFICATIONTYPE];
					}

					if (props.CertificationType == CertificationType.FixInterval)
					{
						if (props.AssignedDate.HasValue)
						{
							// The expiration date is read only once an assigned date exists.
							props.ExpirationDate.SetValue(CommonHelper.GetDate(drItem[Columns.EXPIRATIONDATE]));
						}

						props.OverrideMonths.SetValue(CommonHelper.GetInt(drItem[Columns.OVERRIDESPANMONTHS]));
						props.OverrideInitialMonths.SetValue(CommonHelper.GetInt(drItem[Columns.OVERRIDEINITIALMONTHS]));
						props.OverrideAlertMonths.SetValue(CommonHelper.GetInt(drItem[Columns.OVERRIDEALERTMONTHS]));
						props.Override2ndAlertWeeks.SetValue(CommonHelper.GetInt(drItem[Columns.OVERRIDE2NDALERTWEEKS]));
					}

					if ((props.CertificationType == CertificationType.CalendarYearlyOnce ||
					   props.CertificationType == CertificationType.CalendarYearlyRecurrent)
					    && calendarYearlyRecertificationActive == true)
					{
						// Direct unboxing requires smallint and tinyint column values; DBNull or
						// another type throws InvalidCastException.
						props.ReCertYearlyStartYear = (short)drItem[Columns.CERTYEARLYSTARTYEAR];
						props.ReCertYearlyInterval = (byte)drItem[Columns.CERTYEARLYINTERVAL];
						props.OverrideAlertMonths.SetValue(CommonHelper.GetInt(drItem[Columns.OVERRIDEALERTMONTHS]));
					}

					// The calendar-yearly branch can also set OverrideAlertMonths, but the period
					// is built only for FixInterval.
					if (props.OverrideAlertMonths.HasValue ||
						props.Override2ndAlertWeeks.HasValue)
					{
						if ((!drItem.IsNull(Columns.EXPIRATIONDATE)) &&
							(props.CertificationType == CertificationType.FixInterval))
						{
							// Only these item type ids get a processing period; a DBNull type
							// falls back to 0, which is not in the list.
							List<int> unitModuleTypes = new List<int> { 6, 1, 1001 };

							if (unitModuleTypes.Contains(CommonHelper.GetInt(drItem[Columns.ITEMTYPEID], 0)))
							{
								DateTime overrideDate = CommonHelper.GetDate(drItem[Columns.EXPIRATIONDATE]).Value;
								// Alert months win over weeks: with 3 months and 2 weeks both set,
								// the start is expiration minus 3 months; with only 2 weeks,
								// expiration minus 14 days.
								if (props.OverrideAlertMonths.HasValue)
								{
									overrideDate = overrideDate.AddMonths(props.OverrideAlertMonths.Value * -1);
								}
								else if (props.Override2ndAlertWeeks.HasValue)
								{
									overrideDate = overrideDate.AddDays(props.Override2ndAlertWeeks.Value * -7);
								}
								// Both ends use the caller's short date format, giving "start -
								// end".
								string month = overrideDate.ToString(shortDateFormat) + " - " + CommonHelper.GetDate(drItem[Columns.EXPIRATIONDATE]).Value.ToString(shortDateFormat);
								props.ProcessingPeriod.SetValue(month);
							}
						}
					}
				}
			}
		}

		internal static class Columns
		{
			public const string CERTIFICATE = "certificate_id";
			public const string ASSIGNEDDATE = "assignedDate";
			public const string EXPIRATIONDATE = "overrideDate";
			public const string OVERRIDESPANMONTHS = "overrideSpanMonths";
			public const string OVERRIDEINITIALMONTHS = "overrideInitialMonths";
			public const string OVERRIDEALERTMONTHS = "overrideAlertSpanMonths";
			public const string OVERRIDE2NDALERTWEEKS = "override2ndAlertSpanWeeks";
			public const string CERTIFICATIONTYPE = "certificationType";
			public const string CERTYEARLYINTERVAL = "certYearlyInterval";
			public const string CERTYEARLYSTARTYEAR = "certYearlyStartYear";
			public const string ITEMTYPEID = "itemType_id";
		}
	}
}
