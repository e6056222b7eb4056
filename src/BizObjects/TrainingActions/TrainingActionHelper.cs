/*
 * Turns lists of objects into DataTables by reflection, with one column per public property and
 * one row per item. ColumnNameAttribute supplies the column names. Nullable property types are
 * unwrapped, so a Guid? property becomes a Guid column. An empty list yields a table with columns
 * but no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
	[ComVisible(true)]
	public static class TrainingActionHelper
	{
		public static DataTable ConvertToDataTable<T>(this List<T> data)
		{
			// The columns always come from TrainingActionUserStatus, whatever T is, so the items
			// are expected to be of that type.
			var properties = typeof(TrainingActionUserStatus).GetProperties();

			DataTable table = new DataTable();

			for (int i = 0; i < properties.Length; i++)
			{
				var prop = properties[i];
				// Every property needs the attribute here, because CustomName is read without a
				// null check.
				var attribute = prop.GetCustomAttribute<ColumnNameAttribute>();
				var t = Nullable.GetUnderlyingType(prop.PropertyType);
				table.Columns.Add(attribute.CustomName, t ?? prop.PropertyType);
			}


			// The buffer is reused across items because Rows.Add copies the values into the new
			// row.
			var objects = new object[properties.Length];
			foreach (var item in data)
			{
				for (int i = 0; i < objects.Length; i++)
				{
					objects[i] = properties[i].GetValue(item);
				}
				table.Rows.Add(objects);
			}
			return table;
		}

		public static DataTable ConvertGenericToDataTable<T>(this List<T> data)
		{
			var properties = typeof(T).GetProperties();

			DataTable table = new DataTable();

			for (int i = 0; i < properties.Length; i++)
			{
				var prop = properties[i];
				var attribute = prop.GetCustomAttribute<ColumnNameAttribute>();
				var t = Nullable.GetUnderlyingType(prop.PropertyType);
				// Properties without the attribute fall back to their own name.
				table.Columns.Add(attribute != null ? attribute.CustomName : prop.Name, t ?? prop.PropertyType);
			}


			var objects = new object[properties.Length];
			foreach (var item in data)
			{
				for (int i = 0; i < objects.Length; i++)
				{
					objects[i] = properties[i].GetValue(item);
				}
				table.Rows.Add(objects);
			}
			return table;
		}
	}

	[ComVisible(true)]
	public class ColumnNameAttribute : Attribute
	{
		public ColumnNameAttribute(string name)
		{
			_name = name;
		}

		private string _name;
		public string CustomName
		{
			get { return _name; }
			set { _name = value; }
		}
	}
}
