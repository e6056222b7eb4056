namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.InteropServices;
	using Veldabex.BizObjects;
	using Veldabex.BizObjects.Model;
	using Veldabex.Web.Model.AdminTool;
	using WELRODOR.Utils;

	/// <summary>
	/// A class with the properties of an annotation
	/// </summary>
	[Serializable]
	[ComVisible( true )]
	public class AnnotationModel
		: AbstractModelBase<Guid>, ITitledModel
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the title
		/// </summary>
		public string Title
		{
			get { return _title; }

			set
			{
				if ( _title != value )
				{
					ChangeDetected();
					_title = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the description
		/// </summary>
		public string Description
		{
			get { return _description; }

			set
			{
				if ( _description != value )
				{
					ChangeDetected();
					_description = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the annotation's type
		/// </summary>
		public BOAnnotations.AnnotationType AnnotationType
		{
			get { return _annotationType; }

			set
			{
				if ( _annotationType != value )
				{
					ChangeDetected();
					_annotationType = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the document's id for download
		/// </summary>
		public Guid? FileId
		{
			get { return _fileId; }

			set
			{
				if ( _fileId != value )
				{
					ChangeDetected();
					_fileId = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the documents filename
		/// </summary>
		public string FileName
		{
			get { return _fileName; }

			set
			{
				if ( _fileName != value )
				{
					// This flag is separate from the general change tracking. It stays true until
					// a save clears it, even if the name is later set back.
					_fileNameHasChanged = true;
					ChangeDetected();
					_fileName = value;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether a new attachement has been added
		/// </summary>
		public bool FileHasChanged
		{
			get { return _fileNameHasChanged; }
		}

		/// <summary>
		/// Gets or sets the node's id
		/// </summary>
		[NotViewEquatable]
		public int? NodeId
		{
			get { return _nodeId; }

			set
			{
				if ( _nodeId != value )
				{
					ChangeDetected();
					_nodeId = value;
				}
			}
		}

		/// <summary>
		/// Gets the created
		/// </summary>
		public DateTime? Created
		{
			get { return _created; }
		}

		/// <summary>
		/// Gets the created by
		/// </summary>
		public string CreatedBy
		{
			get { return _createdBy; }
		}

		/// <summary>
		/// Gets creator's id
		/// </summary>
		public int? CreatedByUserId
		{
			get { return _createdByUserId; }
		}

		/// <summary>
		/// Gets the modified
		/// </summary>
		public DateTime? Modified
		{
			get { return _modified; }
		}

		/// <summary>
		/// Gets the modifier's id
		/// </summary>
		public int? ModifiedByUserid
		{
			get { return _modifiedByUserId; }
		}

		/// <summary>
		/// Gets the modified by
		/// </summary>
		public string ModifiedBy
		{
			get { return _modifiedBy; }
		}

		public string ModelTitle
		{
			get { return Title; }
		}

		#endregion

		#region Private fields

		private string _title;
		private string _description;
		private BOAnnotations.AnnotationType _annotationType = BOAnnotations.AnnotationType.General;
		private Guid? _fileId;
		private string _fileName = string.Empty;
		private bool _fileNameHasChanged;
		private int? _nodeId;
		private DateTime? _created;
		private string _createdBy;
		private int? _createdByUserId = 0;
		private DateTime? _modified;
		private int? _modifiedByUserId;
		private string _modifiedBy;

		#endregion

		protected override void LoadDataFromDatabase( AppUser currentUser )
		{
			if ( Id != null )
			{
				DataRow row = BOAnnotations.GetAnnotation( ( Guid )( Id ) );
				if ( row != null )
				{
					Title = row[ "title" ].ToString( );
					Description = row[ "description" ].ToString( );
					// Enum.Parse accepts the numeric id as a string. A number that is not a
					// defined member still parses and gives an undefined enum value.
					AnnotationType = ( BOAnnotations.AnnotationType )Enum.Parse( typeof( BOAnnotations.AnnotationType ), row[ "annotationType_id" ].ToString( ) );
					FileId = row[ "file_id" ].GetGuid( );
					// An empty Guid is normalised to null, so FileId is either null or a real id.
					if( FileId == null || FileId == Guid.Empty )
					{
						FileId = default(Guid?);
					}
					// This writes the field directly, not the property, so loading does not set
					// FileHasChanged or record a change.
					_fileName = row[ "filename" ].ToString( );
					NodeId = row[ "node_id" ].GetInt( );
					_created = ( DateTime? )row[ "created" ].GetDate( );
					_createdByUserId = row[ "createdBy_user_id" ] as int?;
					_createdBy = row[ "createdBy" ].ToString( );
					_modified = row[ "modified" ].GetDate( );
					_modifiedBy = row[ "modifiedBy" ] as string;
					_modifiedByUserId = row[ "modifiedBy_user_id" ] as int?;
				}
			}
			else
			{
				// A new annotation gets its Id here. SaveDataToDatabase casts Id to Guid and needs
				// one.
				Id = Guid.NewGuid( );
				Title = "";
				Description = "";
				AnnotationType = BOAnnotations.AnnotationType.General;
			}
		}

		protected override void SaveDataToDatabase( AppUser currentUser )
		{
			// Nothing is written unless a property setter recorded a change. FileHasChanged is
			// cleared only after a successful call.
			if ( HasChanged )
			{
				BOAnnotations.SaveAnnotation( currentUser.UserId , currentUser.MandantId , ( Guid )Id , Title , Description , FileId , AnnotationType , NodeId , null );
				_fileNameHasChanged = false;
			}
		}
	}

	/// <summary>
	/// The base class for all model classes
	/// </summary>
	[Serializable]
	[ComVisible( true )]
	public class AnnotationsModelBase : AbstractModelBase<Guid>
	{
		#region Public Properties and methods

		/// <summary>
		/// This is true when the list itself was added to or removed from, or when any single
		/// annotation reports a change. Editing an annotation in place is therefore enough to
		/// trigger SaveAnnotations.
		/// </summary>
		public bool HasChangedAnnotation
		{
			get
			{
				if( !_hasChangedAnnotation )
				{
					foreach( var annoation in _annotations )
					{
						if( annoation.HasChanged )
							return true;
					}
				}
				return _hasChangedAnnotation;
			}
		}

		public override bool HasChanged
		{
			get
			{
				return base.HasChanged || HasChangedAnnotation;
			}
		}

		/// <summary>
		/// This also resets each annotation's own flag, or HasChangedAnnotation would stay true
		/// through its children.
		/// </summary>
		public override void ResetChanges( )
		{
			base.ResetChanges();
			_hasChangedAnnotation = false;
			foreach( var annotation in _annotations )
				annotation.ResetChanges();
		}

		public List<AnnotationModel> Annotations
		{
			get { return _annotations; }
		}

		public void AddAnnotation( AnnotationModel annotationModel )
		{
			_annotations.Add( annotationModel );
			ChangeDetectedAnnotation( );
		}

		public void RemoveAnnotation( AnnotationModel annotationModel )
		{
			// A change is recorded only if the annotation was actually in the list.
			if( _annotations.Remove( annotationModel ) )
				ChangeDetectedAnnotation( );
		}

		public AnnotationModel GetAnnotationById( Guid annotation_id )
		{
			foreach( var annotation in _annotations )
			{
				if( annotation.Id == annotation_id )
					return annotation;
			}
			return null;
		}

		[NotViewEquatable]
		public Guid CreatedByMandator
		{
			get { return _createdByMandator; }
		}

		#endregion

		#region Private fields

		private bool _hasChangedAnnotation;
		private List<AnnotationModel> _annotations = new List<AnnotationModel>( );

		protected Guid _createdByMandator;

		#endregion

		#region Constructor

		public AnnotationsModelBase( )
		{
		}

		#endregion

		private void ChangeDetectedAnnotation( )
		{
			_hasChangedAnnotation = true;
		}

		#region Database Handling

		/// <summary>
		/// The list is cleared first so that loading again does not duplicate entries. Each
		/// annotation then loads its own data through InitPageData, one call per row found.
		/// </summary>
		protected void LoadAnnotations( AppUser currentUser )
		{
			if( Id != null )
			{
				DataTable table = BOAnnotations.GetAnnotations( null , ( Guid )Id , null , null );
				_annotations.Clear( );
				foreach( DataRow row in table.Rows )
				{
					var annotationModel = new AnnotationModel { Id = row[ "id" ].GetGuid( ) };
					annotationModel.InitPageData( currentUser );
					_annotations.Add( annotationModel );
				}
			}
		}

		/// <summary>
		/// This reconciles the stored annotations with the in-memory list. Stored rows missing from
		/// the list are deleted, and rows still present are saved only if changed. List entries
		/// with no stored row are saved and then linked to this object. Both passes compare against
		/// the one table read up front. Returns true if any database call was made.
		/// </summary>
		protected bool SaveAnnotations( AppUser currentUser )
		{
			bool changesWasApplied = false;

			if( HasChangedAnnotation )
			{
				var table = BOAnnotations.GetAnnotations( null , ( Guid )Id , null , null );

				//Remove unnecessary Annotations
				foreach( DataRow row in table.Rows )
				{
					Guid id = row[ "id" ].GetGuid( );
					AnnotationModel annotationModel = null;
					foreach( AnnotationModel annotation in _annotations )
					{
						// Every annotation in the list must have an Id. The cast throws on a null
						// Id.
						if( (Guid)annotation.Id == id )
						{
							annotationModel = annotation;
							break;
						}
					}

					if( annotationModel == null )
					{
						BOAnnotations.DeleteAnnotation( id );
						changesWasApplied = true;
					}
					else if( annotationModel.HasChanged )
					{
						annotationModel.Save( currentUser );
						changesWasApplied = true;
					}
				}
				//Add new Annotations
				foreach( var annotationModel in _annotations )
				{
					bool isNew = true;

					foreach( DataRow row in table.Rows )
					{
						Guid id = row[ "id" ].GetGuid( );
						if( annotationModel.Id == id )
						{
							isNew = false;
							break;
						}
					}

					if( isNew )
					{
						// The annotation is saved before ApplyAnnotationToObject, so the row
						// exists when it is linked.
						annotationModel.Save( currentUser );
						BOAnnotations.ApplyAnnotationToObject( (Guid)annotationModel.Id , (Guid)Id );
						changesWasApplied = true;
					}
				}
			}

			return changesWasApplied;
		}

		#endregion

		protected override void LoadDataFromDatabase( AppUser currentUser )
		{
			LoadAnnotations( currentUser );
		}

		protected override void SaveDataToDatabase( AppUser currentUser )
		{
			SaveAnnotations( currentUser );
		}

	}

	[Serializable]
	[ComVisible( true )]
	public class AppointmentModel
		: AbstractModelBase<Guid>, ITitledModel
	{
		#region Public Properties

		/// <summary>
		/// Gets the appointment type
		/// </summary>
		public BOAppointments.AppointmentType AppointmentType
		{
			get { return _appointmentType; }
		}

		/// <summary>
		/// Gets or sets the title
		/// </summary>
		public string Title
		{
			get { return _title; }

			set
			{
				if ( _title != value )
				{
					ChangeDetected();
					_title = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the description
		/// </summary>
		public string Description
		{
			get { return _description; }

			set
			{
				if ( _description != value )
				{
					ChangeDetected();
					_description = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the location
		/// </summary>
		public string Location
		{
			get { return _location; }

			set
			{
				if ( _location != value )
				{
					ChangeDetected();
					_location = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the url
		/// </summary>
		public string Url
		{
			get { return _url; }

			set
			{
				if ( _url != value )
				{
					ChangeDetected();
					_url = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the start date
		/// </summary>
		public DateTime StartDate
		{
			get { return _startDate; }

			set
			{
				if ( _startDate != value )
				{
					ChangeDetected();
					_startDate = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the end date
		/// </summary>
		public DateTime? EndDate
		{
			get { return _endDate; }

			set
			{
				if ( _endDate != value )
				{
					ChangeDetected();
					_endDate = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the buffer before
		/// </summary>
		public int? BufferBefore
		{
			get { return _bufferBefore; }

			set
			{
				if ( _bufferBefore != value )
				{
					ChangeDetected();
					_bufferBefore = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the buffer after
		/// </summary>
		public int? BufferAfter
		{
			get { return _bufferAfter; }

			set
			{
				if ( _bufferAfter != value )
				{
					ChangeDetected();
					_bufferAfter = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the start date + buffer before
		/// </summary>
		public DateTime? StartDateWithBuffer
		{
			// The getter shows the start moved earlier by BufferBefore minutes: a start of 10:00
			// with a buffer of 15 gives 09:45. Without a buffer it is just StartDate.
			get { return ( _bufferBefore.HasValue ? _startDate.AddMinutes( -_bufferBefore.Value ) : _startDate ); }

			// This is the inverse of the getter: setting 09:45 with a buffer of 15 stores a
			// StartDate of 10:00. It uses the buffer held at the time, so set BufferBefore first.
			set
			{
				if ( _bufferBefore.HasValue && value.HasValue )
					StartDate = value.Value.AddMinutes( _bufferBefore.Value );
				else
					StartDate = value.Value;
			}
		}

		/// <summary>
		/// Gets or sets the end date + buffer after
		/// </summary>
		public DateTime? EndDateWithBuffer
		{
			// The end moves later by BufferAfter minutes: an end of 11:00 with a buffer of 30
			// gives 11:30. A missing EndDate stays null whatever the buffer.
			get { return ( _endDate.HasValue && _bufferAfter.HasValue ? _endDate.Value.AddMinutes( _bufferAfter.Value ) : _endDate ); }

			// This is the inverse of the getter: 11:30 with a buffer of 30 stores 11:00. It reads
			// the current BufferAfter, so set that first. A null value clears EndDate.
			set
			{
				if ( _bufferAfter.HasValue && value.HasValue )
					EndDate = value.Value.AddMinutes( -_bufferAfter.Value );
				else
					EndDate = value;
			}
		}

		/// <summary>
		/// Gets or sets the eventtype
		/// </summary>
		public BOTraining.EventType? EventType
		{
			get { return _eventType; }

			set
			{
				if ( _eventType != value )
				{
					ChangeDetected();
					_eventType = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the reason
		/// </summary>
		public string Reason
		{
			get { return _reason; }

			set
			{
				if ( _reason != value )
				{
					ChangeDetected();
					_reason = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the instructions
		/// </summary>
		public string Instructions
		{
			get { return _instructions; }

			set
			{
				if ( _instructions != value )
				{
					ChangeDetected();
					_instructions = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the room id
		/// </summary>
		public Guid? RoomId
		{
			get { return _roomId; }

			set
			{
				if ( _roomId != value )
				{
					ChangeDetected();
					_roomId = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the user id
		/// </summary>
		public int? UserId
		{
			get { return _userId; }

			set
			{
				if ( _userId != value )
				{
					ChangeDetected();
					_userId = value;
				}
			}
		}

		/// <summary>
		/// Gets the created
		/// </summary>
		public DateTime? Created
		{
			get { return _created; }
		}

		/// <summary>
		/// Gets the created by
		/// </summary>
		public string CreatedBy
		{
			get { return _createdBy; }
		}

		/// <summary>
		/// Gets creator's id
		/// </summary>
		public int? CreatedByUserId
		{
			get { return _createdByUserId; }
		}

		/// <summary>
		/// Gets the modified
		/// </summary>
		public DateTime? Modified
		{
			get { return _modified; }
		}

		/// <summary>
		/// Gets the modifier's id
		/// </summary>
		public int? ModifiedByUserid
		{
			get { return _modifiedByUserId; }
		}

		/// <summary>
		/// Gets the modified by
		/// </summary>
		public string ModifiedBy
		{
			get { return _modifiedBy; }
		}

		/// <summary>
		/// Gets or sets the calendar color
		/// </summary>
		public Color CalendarColor
		{
			get { return _calendarColor; }

			set
			{
				if ( _calendarColor != value )
				{
					ChangeDetected();
					_calendarColor = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the item is deleted
		/// </summary>
		public bool Deleted
		{
			get { return _deleted; }

			// This setter does not call ChangeDetected, so setting Deleted alone does not make
			// HasChanged true.
			set
			{
				_deleted = value;
			}
		}

		/// <summary>
		/// Gets the media that are needed for the event
		/// </summary>
		public Dictionary<Guid , int> Media
		{
			get { return _media; }
		}
		/// <summary>
		/// Adds a media or edits its quantity if it already exists in the dictionary
		/// </summary>
		public void AddEditMedia( Guid media_id , int quantity )
		{
			if ( _media.ContainsKey( media_id ) )
			{
				if ( _media[ media_id ] == quantity )
					return;
				else
					_media[ media_id ] = quantity;
			}
			else
			{
				_media.Add( media_id , quantity );
			}
			ChangeDetected();
		}

		/// <summary>
		/// Removes a media from the dictionary
		/// </summary>
		public void RemoveMedia( Guid media_id )
		{
			if ( _media.Remove( media_id ) )
				ChangeDetected();

		}

		/// <summary>
		/// Removes all media from the dictionary
		/// </summary>
		public void RemoveAllMedia( )
		{
			// A new dictionary replaces the old one, so a dictionary taken earlier from Media
			// keeps its old entries. A change is recorded even when there was nothing to remove.
			_media = new Dictionary<Guid , int>();
			ChangeDetected();
		}

		/// <summary>
		/// Gets the users that are needed for the event
		/// </summary>
		public Dictionary<int , string> Users
		{
			get { return _users; }
		}
		/// <summary>
		/// Adds a user
		/// </summary>
		public void AddEditUser( int user_id , string name )
		{
			if ( _users.ContainsKey( user_id ) )
			{
				return;
			}
			else
			{
				_users.Add( user_id , name );
			}
			ChangeDetected();
		}

		/// <summary>
		/// Removes a user from the dictionary
		/// </summary>
		public void RemoveUser( int user_id )
		{
			if ( _users.Remove( user_id ) )
				ChangeDetected();

		}

		/// <summary>
		/// Gets the target groups that are allowed to register for the event
		/// </summary>
		public Dictionary<int , string> TargetGroups
		{
			get { return _targetGroups; }
		}
		/// <summary>
		/// Adds a target group
		/// </summary>
		public void AddEditTargetGroup( int tg_id , string name )
		{
			if ( _targetGroups.ContainsKey( tg_id ) )
			{
				return;
			}
			else
			{
				_targetGroups.Add( tg_id , name );
			}
			ChangeDetected();
		}

		/// <summary>
		/// Removes a target group from the dictionary
		/// </summary>
		public void RemoveTargetGroup( int tg_id )
		{
			if ( _targetGroups.Remove( tg_id ) )
				ChangeDetected();

		}


		public string ModelTitle
		{
			get { return Title; }
		}

		#endregion

		#region Private fields

		private BOAppointments.AppointmentType _appointmentType;
		private string _title;
		private string _description;
		private string _location;
		private string _url;
		private DateTime _startDate;
		private DateTime? _endDate;
		private int? _bufferBefore;
		private int? _bufferAfter;
		private BOTraining.EventType? _eventType;
		private string _reason;
		private string _instructions;
		private Guid? _roomId;
		private int? _userId;
		private DateTime? _created;
		private string _createdBy;
		private int? _createdByUserId = 0;
		private DateTime? _modified;
		private int? _modifiedByUserId;
		private string _modifiedBy;
		private Color _calendarColor = Color.Empty;
		private bool _deleted;

		private Dictionary<Guid , int> _media = new Dictionary<Guid , int>();
		private Dictionary<int , string> _users = new Dictionary<int , string>();
		private Dictionary<int , string> _targetGroups = new Dictionary<int , string>();

		#endregion

		public AppointmentModel( )
		{
		}

		public AppointmentModel( BOAppointments.AppointmentType appointmentType )
		{
			_appointmentType = appointmentType;
		}

		#region Database Handling

		protected override void LoadDataFromDatabase( AppUser currentUser )
		{
			if ( Id != null )
			{
				DataRow row = BOAppointments.Instance.GetAppointment( Id.Value );
				if ( row != null )
				{
					// This writes the field, because AppointmentType has no setter. Otherwise only
					// the constructor sets it.
					_appointmentType = ( BOAppointments.AppointmentType )Enum.Parse( typeof( BOAppointments.AppointmentType ) , row[ "appointmentType_id" ].ToString() );
					Title = row[ "title" ].ToString();
					Description = row[ "description" ].ToString();
					Location = row[ "location" ].ToString();
					Url = row[ "url" ].ToString();
					StartDate = ( DateTime )row[ "start_date" ].GetDate( );
					EndDate = row[ "end_date" ].GetDate( );
					BufferBefore = row[ "bufferBefore" ].GetInt( );
					BufferAfter = row[ "bufferAfter" ].GetInt( );
					// The column holds the enum's integer value, and DBNull becomes a null
					// EventType.
					EventType = ( row.IsNull( "eventType_id" ) ? ( BOTraining.EventType? )null : ( BOTraining.EventType )( int )row[ "eventType_id" ] );
					Reason = row[ "reason" ].ToString();
					Instructions = row[ "instructions" ].ToString();
					RoomId = row[ "room_id" ].GetGuidNullable( );
					UserId = row[ "intUserCn" ].GetInt( );
					// The colour is stored as an ARGB integer. A null column means no colour,
					// which is Color.Empty.
					CalendarColor = row.IsNull( "calendarColor" ) ? Color.Empty : Color.FromArgb( ( int )row[ "calendarColor" ] );
					_created = ( DateTime? )row[ "created" ].GetDate( );
					_createdByUserId = row[ "createdBy_user_id" ] as int?;
					_createdBy = row[ "createdBy" ].ToString( );
					_modified = row[ "modified" ].GetDate( );
					_modifiedBy = row[ "modifiedBy" ] as string;
					_modifiedByUserId = row[ "modifiedBy_user_id" ] as int?;
					DataTable tblMedia = BOTrainingLocations.GetMediaForItem( Id.Value );
					// Clearing first keeps repeated loads from adding entries twice.
					// Dictionary.Add throws if the same key comes back twice in one result.
					Media.Clear();
					foreach( DataRow row2 in tblMedia.Rows )
					{
						Media.Add( ( Guid )row2[ "media_id" ] , row2[ "quantity" ].GetInt( 0 ) );
					}
					DataTable tblUsers = BOAppointments.GetAppointmentsUsers( Id.Value , null );
					Users.Clear();
					foreach( DataRow row2 in tblUsers.Rows )
					{
						Users.Add( ( int )row2[ "user_id" ] , row2[ "fullName" ].ToString() );
					}
					DataTable tblTargetGroups = BOAppointments.Instance.SelectAppointmentsTargetGroups( Id.Value );
					TargetGroups.Clear();
					foreach( DataRow row2 in tblTargetGroups.Rows )
					{
						TargetGroups.Add( ( int )row2[ "targetGroup_id" ] , row2[ "titleForLearners" ].ToString() );
					}
				}
			}
			else
			{
				Id = Guid.NewGuid();
				Title = "";
				Description = "";
			}
		}

		protected override void SaveDataToDatabase( AppUser currentUser )
		{
			// Nothing is written, including the media, user and target group links, unless a
			// change was recorded.
			if ( HasChanged )
			{
				// Load already assigns an Id to new appointments. This covers a model saved
				// without loading first.
				if ( !Id.HasValue )
					Id = Guid.NewGuid();

				BOAppointments.Instance.SaveAppointment( Id.Value , AppointmentType , currentUser.MandantId , currentUser.UserId , Title , Description ,
								   Location , Url , StartDate , EndDate , BufferBefore , BufferAfter , EventType , Reason , Instructions , CalendarColor , RoomId , currentUser.UserId );

				// Media, users and target groups are saved by removing every existing link and
				// then writing the current dictionaries again. The dictionaries are therefore the
				// complete set, not a list of changes.
				BOTrainingLocations.RemoveMediaFromItem( Id.Value , null );
				if ( Media != null )
				{
					foreach( var media_id in Media.Keys )
					{
						BOTrainingLocations.BookMediaForItem( media_id , Id.Value , Media[ media_id ] );
					}
				}
				BOAppointments.RemoveFromUser( Id.Value , null );
				if ( Users != null )
				{
					foreach( var user_id in Users.Keys )
					{
						BOAppointments.ApplyToUser( Id.Value , user_id );
					}
				}
				BOAppointments.RemoveFromTargetGroup( Id.Value , null );
				if ( TargetGroups != null )
				{
					BOAppointments.ApplyToTargetGroups( Id.Value , TargetGroups.Keys.ToList() );
				}
			}
		}

		#endregion
	}
}
