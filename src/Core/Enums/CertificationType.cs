/*
 * Certification types with implicit values, from None at 0 to CalendarYearlyOnce at 3, each tagged
 * with a ResourceWrapper description constant; None is also the enum default.
 */
using System.ComponentModel;
using Veldabex.Core.Resources;

namespace Veldabex.Core.Enums
{
	public enum CertificationType
	{
		[Description(ResourceWrapper.ResourceValueCertificationTypeNone)]
		None,

		[Description(ResourceWrapper.ResourceValueCertificationTypeFixInterval)]
      FixInterval,

		[Description(ResourceWrapper.ResourceValueCertificationTypeCalendarYearlyRecurrent)]
		CalendarYearlyRecurrent,

		[Description(ResourceWrapper.ResourceValueCertificationTypeCalendarYearlyOnce)]
		CalendarYearlyOnce
	}
}
