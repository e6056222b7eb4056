/*
 * Reads an item's data row and fills the costs tab: the formatted cost, the cancellation policy
 * and the requirements. If no row exists, the properties are not touched.
 */
using System;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using Veldabex.Core.Properties;
using Veldabex.Web.UI.ViewModel.Tabs;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.ViewModelManager
{

	[ComVisible(true)]
	public static class LoadCostProperties
	{
		public static void Load(Guid id, CultureInfo cultureInfo, CostsTab.Properties props)
		{
			DataRow drItem = BOItems.GetItemData(id);
			if (drItem == null)
			{
				return;
			}

			// Null when the column holds no value, which selects the "-" display below.
			decimal? costs = CommonHelper.GetDecimal(drItem[Columns.COSTS]);

			// A present cost is prefixed with the euro sign and formatted for the given culture.
			props.Costs.SetValue(costs != null ? "€ " + CommonHelper.DecimalToStringRegional(costs.Value, cultureInfo) : "-");
			// A DBNull column becomes an empty string through ToString.
			props.Cancelation.SetValue(drItem[Columns.CANCELATION].ToString());
			props.Prerequisites.SetValue(drItem[Columns.REQUIREMENTS].ToString());
		}

		internal static class Columns
		{
			public const string COSTS = "costs";
			public const string CANCELATION = "cancellationPolicy";
			public const string REQUIREMENTS = "requirements";
		}
	}
}
