/*
 * Small wrapper objects carrying database ids, Guid or int, so stats calls pass typed values
 * instead of raw ids. Some also hold a DataRow and expose its columns as strings. Constructing a
 * VOTheme, VOUser or VOSeminar from a string id loads that row through a business object, and
 * every VOTheme constructor also queries its import dates through a new BOThemes. The serializable
 * types keep only their ids and precomputed strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;

using Veldabex.BizObjects;

namespace Veldabex.BizObjects.Stats
{
	/// <summary>
	/// Mandator VO used to assum correct id type handling.
	/// </summary>
	[ComVisible(true)]
	public class VOMandator
	{
		private System.Guid id = System.Guid.Empty;

		public System.Guid ID	{ get { return this.id;	}	}

		public VOMandator(System.Guid id)
		{
			this.id = id;
		}
	}

	/// <summary>
	/// Platform session VO used to assure correct id type handling.
	/// </summary>
	[ComVisible(true)]
	[Serializable]
	public class VOPlatformSession
	{
		private System.Guid id = System.Guid.Empty;

		public System.Guid ID	{ get { return this.id; }}

		public VOPlatformSession(System.Guid id)
		{
			this.id = id;
		}

		public override string ToString()
		{
			return id.ToString();
		}
	}

	/// <summary>
	/// Theme session VO used to assure correct Id type handling.
	/// </summary>
	[ComVisible(true)]
	[Serializable]
	public class VOThemeSession
	{
		private System.Guid id = System.Guid.Empty;
		private System.Guid themeID = System.Guid.Empty;

		public System.Guid ID			{ get { return this.id; }}
		public System.Guid ThemeID		{ get { return this.themeID; }}

		public VOThemeSession(System.Guid id, System.Guid themeID)
		{
			this.id = id;
			this.themeID = themeID;
		}

		public override string ToString()
		{
			return id.ToString() + " [theme: " + themeID.ToString() + "]";
		}
	}

	/// <summary>
	/// Theme VO used to assure correct id type handling.
	/// </summary>
	[ComVisible(true)]
	public class VOTheme
	{
		private System.Guid id = System.Guid.Empty;
		private DataRow data;
		private DateTime firstImport;
		private DateTime lastImport;

		public System.Guid ID	{ get { return this.id; }}

		public VOTheme(DataRow data)
		{
			this.data = data;
			// Unboxing throws if the GUID_Thema column is DBNull or not a Guid.
			this.id = (System.Guid) data ["GUID_Thema"];

			// Runs a stored procedure on every construction, so building a theme costs a database
			// round trip.
			UpdateImportDates();
		}

		public VOTheme ( string id, int current_user_id )
		{
			// Throws FormatException when the string is not a valid Guid, before any database
			// call.
			this.id = new Guid ( id );
			this.data = BOTheme.SelectByID( this.id, current_user_id );
			
			UpdateImportDates();			
		}

		private void UpdateImportDates()
		{
			// The parameterless constructor leaves the mandator null, which works here because
			// FillThemeImportDates does not call ConfigureMandator.
			BOThemes themes = new BOThemes ();
			themes.FillThemeImportDates ( this );
		}

		public string ThemeTitle 
		{ 
			// The property getters read the row on each access; a DBNull value becomes an empty
			// string through ToString.
			get { return this.data ["ThemeTitle"].ToString();	}
		}

		public string SeminarTitle 
		{ 
			get { return data ["SeminarTitle"].ToString();	}
		}

		public string Title
		{
			get	{ return data ["title"].ToString();	}
		}

		public string TitleForLearners
		{
			get	{ return data ["titleForLearners"].ToString();	}
		}

		/// <summary>
		/// Set by BOThemes.FillThemeImportDates; DateTime.MinValue when no import date was found.
		/// </summary>
		public DateTime FirstImportDate
		{
			get { return firstImport; }
			set { firstImport = value; }
		}

		public DateTime LastImportDate
		{
			get { return lastImport; }
			set { lastImport = value; }
		}

		public override string ToString()
		{
			return id.ToString();
		}
	}

	[ComVisible(true)]
	[Serializable]
	public class VOUser
	{
		private int id;
		/// <summary>
		/// Excluded from serialization, so after deserialization only id, fullName and loginName
		/// remain.
		/// </summary>
		[NonSerialized]
		private DataRow data;
		private String fullName;
		private String loginName;

		public int ID { get { return this.id; }}		

		// legacy VO
		public VOUser(int id)
		{
			this.id = id;
		}

		// dynamic VO, includes descUser_id
		public VOUser ( string id )
			: this ( Int32.Parse ( id ) )
		{
			this.data = BOUser.SelectByID ( Int32.Parse ( id ) );

			// Computed once here so the name survives serialization without the row; first and
			// last name are joined by a single space.
			fullName = ( data["firstname"] == null ? "" : data["firstname"].ToString() ) + " " + ( data["lastname"] == null ? "" : data["lastname"].ToString() );
			loginName = data["descUserCn"].ToString();
		}

		public String FullName
		{
			get { return fullName; }
		}

		public String LoginName
		{
			get { return loginName; }
		}
	}

	/// <summary>
	/// Seminar VO used to assure correct id type handling.
	/// </summary>
	[ComVisible(true)]
	public class VOSeminar
	{
		private System.Guid id = System.Guid.Empty;
		private System.Data.DataRow data;
		public System.Guid ID	{ get { return this.id; }}

		public VOSeminar(System.Data.DataRow data)
		{
			this.id = (System.Guid) data ["id"];
			this.data = data;
		}

		public VOSeminar ( string id )
		{
			this.id = new Guid ( id );
			// Passes the original string id, not the parsed Guid, to the module lookup.
			this.data = Veldabex.BizObjects.BOModules.Instance.GetModule ( id );
		}

		public string Title
		{
			get	{ return this.data ["title"].ToString();	}
		}

		public string TitleForLearners
		{
			get	{ return this.data ["titleForLearners"].ToString();	}
		}

		public string SeminarDescription
		{
			get { return this.data ["SeminarDescription"].ToString(); }
		}

		public override string ToString()
		{

			return id.ToString();
		}
	}

	/// <summary>
	/// TargetGroup VO used to assure correct id type handling.
	/// </summary>
	[ComVisible(true)]
	public class VOTargetGroup
	{
		/// <summary>
		/// Remains 0 only if a caller passes 0.
		/// </summary>
		private int id = 0;

		public int ID	{ get { return this.id; }}

		public VOTargetGroup(int id)
		{
			this.id = id;
		}
	}
}
