/*
 * Builds a per-mandator exchanger from an "exchanger" XML element by copying every value of a
 * parsed ExchangerType definition and then reading drop folder, file name pattern, block size and
 * extra attributes from child elements. The namespace is cleared first, so those child elements
 * are looked up without a namespace, unlike in the base class. The export, feedback and logging
 * file names come from the pattern with its placeholders substituted, or from the current
 * timestamp when no pattern was configured. LastExecution asks the exchanger log for the newest
 * "executed" entry under this code key and, if there is none, under a fallback code key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Linq;
using WELRODOR.Utils;
using log4net;

namespace Veldabex.BizObjects.Model.Exchangers
{
	public class Exchanger : ExchangerType
	{
		private readonly Mandator _mandator;
		/// <summary>
		/// Stays null unless a dropfolder element with a path attribute is present; HasDropFolder
		/// reports exactly that.
		/// </summary>
		private string _dropFolder;
		private readonly Dictionary<string,object> _attributes;
		/// <summary>
		/// Remains 0 when the blocksize element or its maxRecords attribute is missing or not an
		/// integer.
		/// </summary>
		private int _blockSize;

		/// <summary>
		/// An empty pattern makes every file name property fall back to a timestamp name.
		/// </summary>
		private String _fileNamePattern = String.Empty;

		public string DropFolder
		{
			// Check HasDropFolder before reading this, because Path.Combine throws on a null path.
			get { return Path.Combine(_dropFolder, _mandator.Name); }
		}
		public bool HasDropFolder
		{
			get
			{
				return !string.IsNullOrEmpty(_dropFolder);
			}
		}
		public Dictionary<string,object> Attributes
		{
			get { return _attributes;}
		}

		private const string CODEKEY = "CODEKEY";
		public const string QUALIFICATION = "QUALIFICATION";
		private const string DATE = "DATE";
		private const string TIME = "TIME";
		internal Exchanger(XElement node, ExchangerType item, Mandator mandator)
		{
			_mandator = mandator;
			_codekey = item.Codekey;
			_fileName = item.FileName;
			_updateUserQualificationPeriods = item.UpdateUserQualificationPeriods;
			_logic = item.Logic;
			_needsFeedback = item.NeedsFeedback;
			_needsDownload = item.DownloadAllowed;
			_exchangerType = item.ExportType;
			_title = item.Title;
			_description = item.Description;
			_availableQualificationType = item.AvailableForQualificationType;
			// Replaces the base class default namespace, so the child elements of an exchanger
			// element must be unqualified.
			_namespace = string.Empty;
			_attributes = new Dictionary<string, object>();
			// The element name check ignores case; any other element is rejected with an
			// exception.
			if (!node.Name.LocalName.ToLower().Equals("exchanger"))
			{
				throw new Exception(string.Format("given element node {0} is not a valid exchanger element", node.Name));
			}

			if (node.Element(_namespace + "dropfolder") != null &&
				node.Element(_namespace + "dropfolder").HasAttributes &&
				(node.Element(_namespace + "dropfolder").Attribute("path") != null))
			{
				_dropFolder = node.Element(_namespace + "dropfolder").Attribute("path").Value.ToString();	
			}

			if (node.Element(_namespace + "file") != null && node.Element(_namespace + "file").HasAttributes &&
					(node.Element(_namespace + "file").Attribute("name") != null))
			{
				_fileNamePattern = node.Element(_namespace + "file").Attribute("name").Value.ToString();
			}

			if (node.Element(_namespace + "blocksize") != null && node.Element(_namespace + "blocksize").HasAttributes &&
					(node.Element(_namespace + "blocksize").Attribute("maxRecords") != null))
			{
				// TryParse already yields 0 on failure; for example maxRecords="abc" leaves
				// MaxRecords at 0.
				if (!Int32.TryParse(node.Element(_namespace + "blocksize").Attribute("maxRecords").Value.ToString(), out _blockSize))
				{
					_blockSize = 0;
				}
			}

			if (node.Element(_namespace + "attributes") != null)
			{
				foreach (var att in node.Element(_namespace + "attributes").Elements())
				{
					switch (att.Name.LocalName)
					{
						case "ignoreEducationTimeOlderThan":
							if (att.HasAttributes && att.Attribute("years") != null)
							{
								// Dictionary.Add throws on a duplicate key, so a second
								// ignoreEducationTimeOlderThan element in the same exchanger
								// raises an exception here.
								_attributes.Add("ignoreEducationTimeOlderThan", att.Attribute("years").Value.GetInt().Value);
							}
							break;
					}
				}
			}
		}

		public string ExportFileName
		{
			get
			{
				// With pattern "exp_{CODEKEY}", no definition file name and code key "GDV1", the
				// result is "exp_GDV1.csv"; without a pattern it is the current time as
				// yyyyMMdd_HHmmss plus ".csv".
				return !string.IsNullOrEmpty(_fileNamePattern) ?
						string.Format("{0}.csv", FileName()) :
						string.Format("{0:yyyyMMdd_HHmmss}.csv", DateTime.Now);
			}
		}

		public string FeedbackFileName
		{
			get
			{
				// Uses the same pattern as ExportFileName but adds a "Feedback_" prefix; each call
				// reads the clock again, so it can differ from an export name made earlier.
				return !string.IsNullOrEmpty(_fileNamePattern) ?
						string.Format("Feedback_{0}.csv", FileName()) :
						string.Format("Feedback_{0:yyyyMMdd_HHmmss}.csv", DateTime.Now);
			}
		}

		public string LoggingFileName
		{
			get
			{
				// Uses the same naming rule with a "Logging_" prefix and a .txt extension.
				return !string.IsNullOrEmpty(_fileNamePattern) ?
						string.Format("Logging_{0}.txt", FileName()) :
						string.Format("Logging_{0:yyyyMMdd_HHmmss}.txt", DateTime.Now);
			}
		}

		private string FileName()
		{
			var fileName = _fileNamePattern;
			// The clock is read once, so {DATE} and {TIME} within one name always describe the
			// same instant.
			var now = DateTime.Now;

			// When the definition's file name is set, it replaces {CODEKEY} in preference to the
			// code key itself.
			fileName = !string.IsNullOrEmpty(_fileName) ? fileName.Replace("{CODEKEY}", _fileName) : fileName.Replace("{CODEKEY}", _codekey);
			fileName = fileName.Replace("{DATE}", string.Format("{0:yyyyMMdd}", now));
			fileName = fileName.Replace("{TIME}", string.Format("{0:HHmmss}", now));

			return fileName;
		}
		private static readonly ILog Log = LogManager.GetLogger(typeof(Exchanger));
		/// <summary>
		/// Returns null when neither code key has a logged execution; the fallback query runs only
		/// when the first one finds no row.
		/// </summary>
		public DateTime? LastExecution(Guid qualification, string fallbackCodeKey)
		{
			DateTime? result = null;
			int rowCount = 0;
			//take the last execution by codekey of this exchanger
			DataTable dt = BOExchanger.GetExchangersLog(qualification, _codekey, "timestamp desc", EnumAction.ActExchangerExecuted, null, null, null, 1, ref rowCount);
			if (dt != null && dt.Rows.Count > 0)
			{
				// The cast assumes that the timestamp column holds a non-null DateTime.
				result = (DateTime)dt.Rows[0]["timestamp"];
			}
			//take the last execution by fallbackcodekey (last round of this exchanger)
			else if (!string.IsNullOrEmpty(fallbackCodeKey))
			{
				dt = BOExchanger.GetExchangersLog(qualification, fallbackCodeKey, "timestamp desc", EnumAction.ActExchangerExecuted, null, null, null, 1, ref rowCount);
				if (dt != null && dt.Rows.Count > 0)
				{
					result = (DateTime)dt.Rows[0]["timestamp"];
				}
			}
			return result;
		}

		public int MaxRecords
		{
			// 0 means that no block size was configured.
			get { return _blockSize; }
		}
	}
}
