using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.IO;
using System.Text;
using log4net;
using System.Runtime.InteropServices;

namespace Veldabex.DataAccess
{
	/// <summary>The script executer class provides the ability to read in sql scripts and execute sql embedded within them. Usually the sql would not return any info but
	/// this class could easily be modified to display that information.
	/// </summary>
	[ComVisible(true)]
	public sealed class ScriptExecuter
	{
		#region Members
        private static readonly ILog log = LogManager.GetLogger(typeof(ScriptExecuter));

		/// <summary>
		/// In ADO.NET command timeouts, 0 means no limit.
		/// </summary>
		private const int COMMANDTIMEOUT = 0;
		private string catalog;
		/// <summary>
		/// Key k replaces ###_k_### in each line; values must be strings.
		/// </summary>
		private Hashtable parameters;
		#endregion

		#region Properties
		public Hashtable Parameters
		{
			set
			{
				parameters = value;
			}
		}
		#endregion

		#region Constructors
		public ScriptExecuter()
		{}

		public ScriptExecuter(string catalog)
		{
			this.catalog = catalog;
		}
		#endregion

		#region Events

		public event ScriptExecuter_GUIRefresh GUIRefresh;
		#endregion

		#region Public methods
		public void ProcessBatch(string cmd)
		{
			if(cmd == null)
			{
				throw new Exception("batch is empty");
			}
			StringReader reader = new StringReader(cmd);
			ProcessBatch(reader);
			reader.Close();
		}

		/// <summary>The purpose of this method is to process 'simple' sql script files. 
		/// This method assume a sql script file that has various similar sql operations in it...
		/// eg delete from sometable
		///	 delete from someothertable
		///  update a = b from table a, table b where ...        
		///  .........
		///  so something like 'create script from sql appliation
		/// 
		/// When reading in a single line we evaluate and see if its format in c# is ''go/r/n''... or '^go$  
		/// The go indicates accumilated lines of sql should be one batch / execute in one go.
		/// </summary>
		public void ProcessFileBatch(string fileName)
		{
			if(fileName == null)
			{
				throw new Exception("file is empty");
			}
			System.IO.StreamReader reader = new System.IO.StreamReader(System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read), System.Text.Encoding.Default);
			try
			{
				ProcessBatch(reader);
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Runs the whole script in one transaction, so a failing batch rolls back every batch
		/// before it. A line that is exactly "go" after trimming, in any case, ends a batch; "go 2"
		/// or "go;" stays in the SQL.
		/// </summary>
		public void ProcessBatch(TextReader textReader)
		{
			if(textReader == null)
			{
				throw new Exception("batch is empty");
			}
			DateTime ts = DateTime.Now;
			SqlConnection conn = null;
			SqlTransaction trans = null;
			try
			{
				conn = Database.CreateConnection();
				conn.Open();
				trans = conn.BeginTransaction();
				using(DbAccess dba = new DbAccess(conn, trans))
				{
					string cmd = "";
					int lineBuffer = 1;
					int currentLineBuffer = 0;
					dba.CommandTimeout = COMMANDTIMEOUT;
					while(textReader.Peek() != - 1)
					{
						currentLineBuffer++;						
						string batch = textReader.ReadLine();
						// Replacement is per line, so a placeholder cannot span lines. A null
						// catalog, as with the parameterless constructor, removes the placeholder.
						batch = batch.Replace("###_DBName_###", this.catalog);
						if(parameters != null)
						{
							try
							{
								// Hashtable order is unspecified, so a value holding another
								// placeholder may or may not be replaced.
								foreach(string key in parameters.Keys)
								{
									batch = batch.Replace("###_" + key + "_###", (string)parameters[key]);
								}
							}
							catch(InvalidCastException ex)
							{
								throw new Exception("Replace parameters must be strings.", ex);
							}
						}

						if(batch.Trim().ToLower().StartsWith("go") && batch.Trim().Length == 2)
						{							
							try
							{
								if(!cmd.Trim().Equals(string.Empty))
								{
									dba.ExecuteNonQuery(cmd);
								}
								cmd = "";
								if(GUIRefresh != null)
								{
									// Refreshes at most once per 100 ms between batches.
									if((DateTime.Now - ts).TotalMilliseconds > 100)
									{
										GUIRefresh();
										ts = DateTime.Now;
									}
								}
								lineBuffer += currentLineBuffer;
								currentLineBuffer = 0;
							}
							catch(Exception ex)
							{
								trans.Rollback();
								throw new Exception(string.Format("Script error beginning at line {0}:", lineBuffer), ex);
							}
						}
						else
						{
							cmd += ((cmd == "")? "" : Environment.NewLine) + batch;
						}
					}
					// The last batch runs even without a trailing "go".
					if(cmd.Trim() != "")
					{
						try
						{
							if(!cmd.Trim().Equals(string.Empty))
							{
								dba.ExecuteNonQuery(cmd);
							}
						}
						catch(Exception ex)
						{
							trans.Rollback();											
							throw new Exception(string.Format("Script error beginning at line {0}:", lineBuffer), ex);
						}
					}
					trans.Commit();
				}
			}
			finally
			{
				if(conn != null && conn.State == ConnectionState.Open)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			// Reached only when the script has committed.
			if(GUIRefresh != null)
			{
				GUIRefresh();
			}
		}
		#endregion
	}
}
