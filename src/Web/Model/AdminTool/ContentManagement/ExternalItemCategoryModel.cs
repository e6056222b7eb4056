using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	[Serializable]
	public class ExternalItemCategoryModel : ObjectModel
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(ExternalItemCategoryModel));

		 #region Ctor

		public ExternalItemCategoryModel( int? version = null ) : base()
		{
			 Version		= version;
		}
		 #endregion
		
		 #region Properties
		 
		 #region View properties

		 #endregion
		 
		 #region Internal properties

		 #endregion
		 
		 #region Calculated properties

		 #endregion
		 
		 #endregion
		 
		 #region Methods
		/// <summary>
		/// Adds no rules of its own. ToList copies the base results into a new list.
		/// </summary>
		public override List<ValidationResult> Validate( ValidationContext validationContext, Mandator mandator )
		{
			return base.Validate( validationContext, mandator ).ToList();
		}

		/// <summary>
		/// Loads additional data for the current instance from the database.
		/// </summary>
		/// <remarks>
		/// For the purpose of performance, the instance instantiation does not automatically load related data from the database.
		/// Use this method to load additional data.
		/// </remarks>
		protected override void LoadDataFromDatabase( AppUser currentUser )
		{
			// A missing Id only logs a warning. The fields keep whatever values they had.
			if ( Id == null )
				log.Warn ( "LoadDataFromDatabase() called when Id is null" );
			else
			{
				System.Data.DataRow _Data = BOObjects.GetObject( (Guid)Id, Version );
				if ( _Data == null )
					log.WarnFormat("Failed to retrieve ExternalItemCategory for Id '{0}' when calling LoadFromDatabase.", Id.Value );
				else
				{
					Title = _Data["Title"].ToString();
					ModifiedData = new ModifiedData( _Data );
				}
			}
		}
		
		/// <summary>
		/// Saves the current instance to the database.
		/// </summary>
		protected override void SaveDataToDatabase( AppUser currentUser )
		{
			Guid? CategoryId = Id;
			int NewVersion;
			// CategoryId is passed by ref and copied back into Id, so whatever id the call leaves
			// there becomes this model's Id. It may be null for a new category. The version comes
			// from the out parameter.
			BOObjects.ChangeObject( BOObjects.ObjectType.ExternalItemCategory, ref CategoryId, currentUser.MandantId, Title, null, null, currentUser, out NewVersion );
			Id = CategoryId;
			Version = NewVersion;
		}
		#endregion
	}
}
