/*
 * ExchangerType parses one namespaced "exchangertype" definition element. Exchangers keeps a
 * mandator's registry of these definitions, grouped by transport type and code key and always
 * loaded from the default mandator's ExchangerTypes.config. It also keeps the mandator's active
 * exchangers from Exchangers.config, and each of those is built only when a definition with the
 * same type and code key exists. The constructor loads the definitions before the exchangers
 * because the second step looks them up. Both load methods run under one mutex and return early
 * when their config is unchanged and already loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using WELRODOR.Utils;
using log4net;

namespace Veldabex.BizObjects.Model.Exchangers
{
	public class ExchangerType
	{
		//Note: the numeric value is used(!) in the .config files to set the logic
		public enum ExchangeLogic
		{
			/// <summary>
			/// The constructor converts the configured integer with a plain cast, so an integer
			/// that names no member still becomes an unnamed enum value instead of failing.
			/// </summary>
			NONE = 0,
			GDVCREATEUSER = 1,
			GDVEDITUSER = 2,
			GDVCREATEALLUSER = 3,
			GDVCREATEPOINT = 10,
			GDVCANCELPOINT = 12,
			GDVIMPORTPOINT = 20,
		}
		
		//Note: the numeric value is used(!) in the .config files to set the logic
		public enum Type
		{
			/// <summary>
			/// Only the numeric text "1" selects WebService when an active exchanger is matched;
			/// the definition parser uses Enum.Parse, which also accepts the member name.
			/// </summary>
			CSV = 0,
			WebService = 1,
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(ExchangerType));

		protected ExchangeLogic _logic;
		protected bool _needsFeedback;
		protected bool _updateUserQualificationPeriods;
		protected Type _exchangerType;
		protected string _codekey;
		protected string _fileName;
		protected string _title;
		protected string _description;
		protected BOQualifications.QualificationPeriodBeginning _availableQualificationType;
		/// <summary>
		/// Child elements of a definition are qualified with this namespace, while attributes on
		/// the element itself are read unqualified.
		/// </summary>
		protected XNamespace _namespace = (XNamespace) "http://www.viwis.de/xsd/exchangertypes";
		/// <summary>
		/// Stays true unless a download attribute element has needed set to something other than
		/// "1".
		/// </summary>
		protected bool _needsDownload = true;
		public string Codekey
		{
			get
			{
				return _codekey;
			}
		}
		public string FileName
		{
			get { return _fileName; }
		}
		public bool NeedsFeedback
		{
			get { return _needsFeedback; }
		}
		public bool DownloadAllowed
		{
			get { return _needsDownload; }
		}
		public bool UpdateUserQualificationPeriods
		{
			get { return _updateUserQualificationPeriods; }
		}
		public ExchangeLogic Logic
		{
			get { return _logic; }
		}
		internal string Title
		{
			get { return _title; }
		}

		internal string Description
		{
			get { return _description; }
		}

		public Type ExportType
		{
			get { return _exchangerType; }
		}

		public BOQualifications.QualificationPeriodBeginning AvailableForQualificationType
		{
			get { return _availableQualificationType; }
		}

		/// <summary>
		/// Fields keep their defaults here; Exchanger's constructor copies each value from a parsed
		/// definition instead.
		/// </summary>
		protected ExchangerType()
		{
			//might be used only in successor classes
		}
		/// <summary>
		/// The codeKey attribute and the title, description and exchangerlogic child elements are
		/// required, because .Value is read on each without a null check and a missing one throws
		/// NullReferenceException.
		/// </summary>
		internal ExchangerType(XElement node)
		{
				//if the optional attribute type == 1 --> Webservice, default is CSV				
				if (!node.Name.LocalName.ToLower().Equals("exchangertype"))
				{
					throw new Exception(string.Format("given element node {0} is not a valid exchangertype element", node.Name));
				}

				_codekey = node.Attribute("codeKey").Value.ToString();
				// fileName is optional and stays null when absent; Exchanger then uses the code
				// key in its file names.
				_fileName = node.Attribute("fileName") != null ? node.Attribute("fileName").Value : null;
				_exchangerType = Type.CSV;

                if (node.Attribute("type") != null)
				{
                    // Without a type attribute the definition is CSV; an unparsable value makes
                    // Enum.Parse throw.
                    _exchangerType = (Type)Enum.Parse(typeof(Type), node.Attribute("type").Value.ToString());
				}	

				_title = node.Element(_namespace + "title").Attribute("resourceId").Value.ToString();
				_description = node.Element(_namespace + "description").Attribute("resourceId").Value.ToString();
				_logic = (ExchangeLogic)int.Parse(node.Element(_namespace + "exchangerlogic").Attribute("type").Value);
				// FollowingYear is the default unless a qualificationTypes attribute names another
				// value.
				_availableQualificationType = BOQualifications.QualificationPeriodBeginning.FollowingYear;
				if (node.Attribute("qualificationTypes") != null)
				{
					_availableQualificationType = (BOQualifications.QualificationPeriodBeginning)Enum.Parse(typeof(BOQualifications.QualificationPeriodBeginning), node.Attribute("qualificationTypes").Value.ToString());
				}

				if (node.Element(_namespace + "attributes") != null)
				{
					foreach (var att in node.Element(_namespace + "attributes").Elements())
					{
						switch (att.Name.LocalName.ToString())
						{
							case "feedback":
								if (att.HasAttributes && att.Attribute("needed") != null)
								{
									// Only the exact text "1" yields true; any other value sets
									// false, and when the attribute is absent the field keeps
									// false.
									_needsFeedback = att.Attribute("needed").Value.ToString() == "1";
								}
								break;
							case "qualificationperiods":
								if (att.HasAttributes && att.Attribute("update") != null)
								{
									_updateUserQualificationPeriods = att.Attribute("update").Value.ToString() == "1";
								}
								break;
                            case "download":
                                if (att.HasAttributes && att.Attribute("needed") != null)
                                {
                                    this._needsDownload = att.Attribute("needed").Value.ToString() == "1";
                                }
                                break;
						}
					}
				}
		}

		/// <summary>
		/// A leading colon marks a resource key, so ":abc" returns mandator.ResourceString("abc");
		/// any other title is returned as is, and a null title yields a placeholder text naming the
		/// code key.
		/// </summary>
		public string GetTitle(Mandator mandator)
		{
			if (_title == null)
			{
				return string.Format("title for ExchangerType {0} not found",_codekey);
			}
			if(_title.StartsWith(":"))
			{
				return mandator.ResourceString(_title.Substring(1));
			}
			return _title;
		}

		/// <summary>
		/// Resolves the description like GetTitle does, but returns null instead of a placeholder
		/// when no description is set.
		/// </summary>
		public string GetDescription(Mandator mandator)
		{
			if (_description == null)
			{
				return null;
			}
			if (_description.StartsWith(":"))
			{
				return mandator.ResourceString(_description.Substring(1));
			}
			return _description;
		}
	}

	public class Exchangers
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Exchangers));

		/// <summary>
		/// Keyed by code key, so a later exchanger with the same code key replaces an earlier one.
		/// </summary>
		private Dictionary<string, Exchanger> _exchangers; //use dictionary so we can access via codekey
		/// <summary>
		/// Grouped by type first, so the same code key may be defined once for CSV and once for
		/// WebService.
		/// </summary>
		private Dictionary<ExchangerType.Type, Dictionary<string, ExchangerType>> _definedExchangers;
		readonly Mandator _mandator;

		/// <summary>
		/// Serialises the two load methods; each releases it in a finally block, including on the
		/// early return paths.
		/// </summary>
		private readonly System.Threading.Mutex _fileAccessMutix = new System.Threading.Mutex();

		public Exchangers(Mandator mandator)
		{
			_mandator = mandator;
			// Definitions must be loaded first, since matching an active exchanger needs
			// _definedExchangers.
			LoadExchangerDefinitions();
			LoadExchangers(_mandator);
		}

		public void LoadExchangerDefinitions()
		{
			try
			{
				_fileAccessMutix.WaitOne();
				// Reloading is skipped only for a non-default mandator that already has
				// definitions while the default mandator's ExchangerTypes.config is unchanged; the
				// default mandator always reloads.
				if ((!_mandator.IsDefault &&
					 !BOMandator.DefaultMandator.HasChangedXConfig("ExchangerTypes.config")) && _definedExchangers != null)
				{
					return;
				}
				_definedExchangers = null;

				if (_definedExchangers == null)
				{
					// Definitions always come from the default mandator, whichever mandator owns
					// this registry.
					var doc = BOMandator.DefaultMandator.GetXConfig("ExchangerTypes.config");
					if (doc != null)
					{
						GetExchangers(doc, BOMandator.DefaultMandator);
					}
					else
					{
						Log.Warn(string.Format("error reading tile definitions from ExchangerTypes.config for mandator {0}", _mandator.Name));
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are only logged; _definedExchangers may then stay null or partly filled,
				// and HasDefinedExchangers reports false when it is null or empty.
				Log.Error(ex);
			}
			finally
			{
				_fileAccessMutix.ReleaseMutex();
			}
		}

		public Dictionary<string, Exchanger> AvailableExchangers
		{
			get
			{
				if (_exchangers == null)
				{
					_exchangers = new Dictionary<string, Exchanger>();
				}
				return _exchangers;
			}
		}

		/// <summary>
		/// defined available exchangers
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="mandator"></param>
		/// <returns></returns>
		private bool GetExchangers(XDocument doc, Mandator mandator)
		{
			bool success = true;
			try
			{
				foreach (var element in doc.Root.Elements())
				{
					var et = new ExchangerType(element);
					if (_definedExchangers == null)
					{
						_definedExchangers = new Dictionary<ExchangerType.Type, Dictionary<string, ExchangerType>>();
					}
					if (!_definedExchangers.ContainsKey(et.ExportType))
					{
						_definedExchangers.Add(et.ExportType, new Dictionary<string, ExchangerType>());
					}
					if (!_definedExchangers[et.ExportType].ContainsKey(et.Codekey))
					{
						_definedExchangers[et.ExportType].Add(et.Codekey, et);
					}
				}
			}
			catch(Exception ex)
			{
				Log.Error(ex);
				success = false;
			}
			return success;
		}

		public void LoadExchangers(Mandator mandator)
		{
			try
			{
				_fileAccessMutix.WaitOne();

				bool any = false;
				// A non-default mandator also reloads when the default mandator's
				// Exchangers.config has changed.
				if (!_mandator.IsDefault)
				{
					any |= BOMandator.DefaultMandator.HasChangedXConfig("Exchangers.config");
				}
				// The early return needs all three: no change at the default mandator, an existing
				// dictionary and no change to this mandator's own config.
				if (!any && _exchangers != null && !_mandator.HasChangedXConfig("Exchangers.config"))
				{
					return;
				}
				_exchangers = null;

				if (_mandator != null)
				{
					if (_exchangers == null)
					{
						// Exceptions from parsing are not caught in this method; they are raised
						// to the caller after the finally block releases the mutex.
						LoadExchangers(_mandator, _mandator.Exchangers);
					}
					else
					{
						Log.Warn(string.Format("error reading Exchanger.config file for given mandator {0}", _mandator.Name));
					}
				}
			}
			finally
			{
				_fileAccessMutix.ReleaseMutex();
			}
		}

		public bool HasDefinedExchangers
		{
			get { return _definedExchangers != null && _definedExchangers.Count > 0; }
		}

		/// <summary>
		/// define which exchangers are active, a selection of defined exchangers only
		/// </summary>
		/// <param name="mandator"></param>
		/// <param name="doc"></param>
		private void LoadExchangers(Mandator mandator, XDocument doc)
		{
			var detectedOldSchema = false;
			var detectedNewSchema = false;
			if (doc != null)
			{
				foreach (var element in doc.Element("exchangers").Elements())
				{
					var name = element.Name.LocalName.ToLower();
					switch (name)
					{
						case "exchanger":
							detectedNewSchema = true;
							//1. determine ExchangerType
							var mtype = ExchangerType.Type.CSV;
							var codekey = element.Attribute("codeKey").Value.ToString();

							if (element.Attribute("type") != null)
							{
								var type = element.Attribute("type").Value.ToString();
								var typeNumProt = ExchangerType.Type.WebService;

								//it is a webservice
								if (type.Equals(typeNumProt.GetHashCode().ToString()))
								{
									mtype = ExchangerType.Type.WebService;
								}
							}

							if (_definedExchangers != null && _definedExchangers.ContainsKey(mtype) && _definedExchangers[mtype].ContainsKey(codekey))
							{
								//getExchanger Methodtype from Defined Exchangers...
								var exchanger = new Exchanger(element, _definedExchangers[mtype][codekey], _mandator);
								if (_exchangers == null)
								{
									_exchangers = new Dictionary<string, Exchanger>();
								}
								// The indexer overwrites an existing entry, so the last exchanger
								// with a given code key wins.
								_exchangers[exchanger.Codekey] = exchanger;
								if (detectedOldSchema)
								{
									throw new Exception("invalid Exchanger.config file since include mechanism is combined with <exchanger> elements!");
								}
							}
							break;
						case "include":
							detectedOldSchema = true;
							string filename = element.Attribute("file").Value;
							var includeXml = _mandator.GetXConfig(filename);
							if (includeXml != null)
							{
								LoadExchangers(mandator, includeXml);
							}
							else
							{
								Log.WarnFormat("Cannot include {0} for mandator {1}", filename, _mandator.Name);
							}
							if (detectedNewSchema)
							{
								throw new Exception("invalid Exchangers.config file since include mechanism is combined with <area> elements!");
							}
							break;
					}
				}
			}
		}
	}
}
