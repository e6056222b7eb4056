using log4net;
using System;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	/// <summary>
	/// Main Focus.
	///(ModifiedData, CreatedData initialized by calling LoadDataFromDatabase() )
	/// </summary>
	[Serializable]
	public class TrainingEventMainFocusModel : ObjectModel
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingEventMainFocusModel));

		 #region Ctor

		public TrainingEventMainFocusModel( int? version = null ) : base()
		{
			Version		= version;
		}
		 #endregion

		/// <summary>
		/// Loads additional data for the current instance from the database.
		/// </summary>
		/// <remarks>
		/// For the purpose of performance, the instance instantiation does not automatically load related data from the database.
		/// Use this method to load additional data.
		/// </remarks>
		protected override void LoadDataFromDatabase( AppUser currentUser )
		{
			// A missing Id only logs a warning. Title and ModifiedData keep their values.
			if ( Id == null )
			{
				log.Warn ( "LoadDataFromDatabase() called when Id is null" );
			}
			else
			{
				System.Data.DataRow _Data = BOObjects.GetObject( Id.Value, Version );
				if ( _Data == null )
				{
                    log.WarnFormat("Failed to retrieve TrainingMainFocus for Id '{0}' when calling LoadFromDatabase.", Id.Value);
				}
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
			// Captured before the call, because Id is overwritten from MainFocusId afterwards.
			bool isNew = Id == null;

			Guid? MainFocusId = Id;
			int NewVersion;
			BOObjects.ChangeObject( BOObjects.ObjectType.MainFocus, ref MainFocusId, currentUser.MandantId, Title, null, null, currentUser, out NewVersion );
			Id = MainFocusId;
			Version = NewVersion;

			// The log entry uses the Id as it stands after saving.
			if( isNew )
			{
                currentUser.LogAction(EnumAction.ActNewMainFocus,
                    string.Format("Training event main focus '{0}' created.", Title), 0, Id);
			}
			else
			{
                currentUser.LogAction(EnumAction.ActEditMainFocus,
                    string.Format("Training event main focus '{0}' changed.", Title), 0, Id);
			}
		}
	}
}
