/*
 * Describes the certification tab and the certificate values it shows. Visibility comes from a
 * static delegate that must be assigned before Visible is read, because the getter throws while it
 * is unset. The delegate is shared by every instance.
 */
using Veldabex.Core.Enums;
using Veldabex.Core.Properties;
using System;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CertificationItemInfoTab : ItemInfoTab
	{
		private static Func<bool> _checkCondition;

		public CertificationItemInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Certification";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemCertification.ascx";
		}

		public static Func<bool> Visible
		{
			get
			{
				if (_checkCondition != null)
				{
					return _checkCondition;
				}

				throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
			}
			set { _checkCondition = value; }
		}

		/// <summary>
		/// The constructor creates every value wrapper so none is null, and attaches label resource
		/// keys to three of the month overrides and to the certificate id.
		/// </summary>
		public class Properties
		{
			public Properties()
			{
				CertificateId = new GuidPropertyValue();
				ExpirationDate = new DateTimePropertyValue();
				AssignedDate = new DateTimePropertyValue();
				OverrideMonths = new IntPropertyValue();
				OverrideInitialMonths = new IntPropertyValue();
				OverrideAlertMonths = new IntPropertyValue();
				Override2ndAlertWeeks = new IntPropertyValue();
				CertificationType = CertificationType.None;
				// A new set counts as excluded from recertification until a caller sets otherwise.
				IsExcludedFromRecertification = true;
				ProcessingPeriod = new StringPropertyValue();
				
				// Labels 
				OverrideMonths.Label = new PropertyValue<int?, int>.Resources("AdminTool.General.Months");
				OverrideInitialMonths.Label = new PropertyValue<int?, int>.Resources("AdminTool.General.Months");
				OverrideAlertMonths.Label = new PropertyValue<int?, int>.Resources("AdminTool.General.Months");
				CertificateId.Label = new PropertyValue<Guid?, Guid>.Resources("CertificateNotPossible");
							}
			public GuidPropertyValue CertificateId { get; set; }
			public DateTimePropertyValue ExpirationDate { get; set; }

			public DateTimePropertyValue AssignedDate { get; set; }
			public IntPropertyValue OverrideMonths { get; set; }
			public IntPropertyValue OverrideInitialMonths { get; set; }
			public IntPropertyValue OverrideAlertMonths { get; set; }
			public IntPropertyValue Override2ndAlertWeeks { get; set; }
			public bool IsExcludedFromRecertification { get; set; }

			public CertificationType CertificationType { get; set; }

			// Informations for precise date calculations for yearly
			public short ReCertYearlyStartYear { get; set; }
			/// <summary>
			/// Unlike the wrappers, the yearly start year and interval are plain values that start
			/// at 0 until set.
			/// </summary>
			public byte ReCertYearlyInterval { get; set; }

			public StringPropertyValue ProcessingPeriod { get; set; }
		}
	}
}
