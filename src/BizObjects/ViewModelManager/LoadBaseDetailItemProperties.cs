/*
 * Loads an item's base detail row for the given version and copies its trainer info and tag into
 * the view model properties. A missing row, or a DBNull column, leaves the matching property
 * unchanged.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Properties;
using System.Data;
using Veldabex.Web.UI.ViewModel;
using Veldabex.Core.Enums;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.ViewModelManager
{
	[ComVisible(true)]
	public static class LoadBaseDetailItemProperties
	{
		public static void Load(Guid itemId, int? version, BaseDetailItemProperties props)
		{
			DataRow drItem = BOItems.GetItemInfoBaseProperties(itemId, version);

			if (drItem != null)
			{

				if (drItem["trainerInfo"] != DBNull.Value)
				{
					props.TrainerInfo.SetValue(drItem["trainerInfo"].ToString());
				}

				if (drItem["tag"] != DBNull.Value)
				{
					props.CodeKey.SetValue(drItem["tag"].ToString());
				}
			}
		}

		/// <summary>
		/// Column names matching the literals used in Load.
		/// </summary>
		internal static class Columns
		{
			public const string TRAINERINFO = "trainerInfo";
			public const string CODEKEY = "tag";
		}
	}
}
