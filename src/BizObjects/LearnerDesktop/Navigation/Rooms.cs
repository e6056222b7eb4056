/*
 * Caches the rooms of one mandator, built from LearnerRooms.config and LearnerSubRooms.config. The
 * default mandator's files load first, and the mandator's own files are layered on top. Each
 * indexer lookup checks, at most once per caching interval, whether HasChangedXConfig reports a
 * change for either mandator, and rebuilds if so; sub-rooms have their own timer. One Mutex
 * serialises loading and lookups. Because a mutex can be re-acquired by the thread that owns it,
 * Room constructors and sub-room loading can call back into the indexer during a load.
 */
using System;
using System.Threading;
using System.Xml.Linq;
using System.Reflection;
using log4net;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Resources;
using Veldabex.ConfigurationSections;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
	[ComVisible(true)]
	public class Rooms
	{
		public enum CodeKeys
		{
			HomePage,
			Curriculum,
			LearnerProfile,
			News,
			DataExchangeContent,
			SearchResult
		}

		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public Mandator Mandator
		{
			get
			{
				return _mandator;
			}
		}

		private Mandator _mandator;
		/// <summary>
		/// Guards _roomsByCodekey and the reload timestamps; the indexer, both load methods and
		/// their nested calls on the same thread all acquire it.
		/// </summary>
		private Mutex _fillRoomsMutex = new Mutex();

		private ResourceBundlesDatabase _resourceBundlesDatabase;

		private DateTime _lastCheckAll = DateTime.Now;
		private DateTime _lastCheckSubRooms = DateTime.Now;
		private Dictionary<string, Room> _roomsByCodekey;

		private Room _searchResultRoom;
		private Room _searchResultRoomBranded;
		private string _defaultRoomCodekey;

		private int _configCachingTimeSeconds = 15;

		internal Rooms(Mandator mandator)
		{
			if (mandator == null)
			{
				throw new Exception("cannot create a rooms list for an unknown mandator");
			}

			_mandator = mandator;

			// force reload
			_lastCheckAll = DateTime.MinValue;
			_lastCheckSubRooms = DateTime.MinValue;

			// set caching duration if config is available - if not use defaults
			if (VeldabexConfiguration.Technical != null)
			{
				_configCachingTimeSeconds = VeldabexConfiguration.Technical.CachingTimeConfigsSeconds.Integer;
			}
		}

		/// <summary>
		/// check whether rooms and subrooms (re-)loading is needed if this.checkThreshold time has passed since rooms were loaded for the last time
		/// </summary>
		private void LoadRoomsAndSubRooms(string codekey)
		{
			try
			{
				_fillRoomsMutex.WaitOne();

				var now = DateTime.Now;
				var timeSinceLastCheck = now.Subtract(_lastCheckAll);
				var timeSinceLastCheckTotalSeconds = timeSinceLastCheck.TotalSeconds;

				// don't do more checks than every x seconds (e.g. 15) (= caching time)
				if (timeSinceLastCheckTotalSeconds < _configCachingTimeSeconds)
				{
					// Example: with 15-second caching, a lookup 10 seconds after the last check
					// returns here and uses the cached rooms as they are.
					return;
				}

				// reset the invalidation time
				_lastCheckAll = DateTime.Now;
				// The timestamp is reset before the change check, so an unchanged config still
				// waits a full interval before the next check. The codekey argument is used only
				// in these log lines.
				log.DebugFormat("TRYING LoadRoomsAndSubRooms({2}) for {0} - {1:0.000}", _mandator.Name, timeSinceLastCheckTotalSeconds, codekey);

				var hasMandatorSpecific = false;

				if (!_mandator.IsDefault)
				{
					// For a non-default mandator, a change in the default mandator's rooms file
					// also forces a rebuild, because those rooms form the base layer.
					hasMandatorSpecific |= BOMandator.DefaultMandator.HasChangedXConfig("LearnerRooms.config");
				}

				// The rebuild is skipped when rooms exist and no change is reported; the first
				// load always proceeds because _roomsByCodekey is still null.
				if (!hasMandatorSpecific && _roomsByCodekey != null && !_mandator.HasChangedXConfig("LearnerRooms.config"))
				{
					return;
				}
				log.DebugFormat("DOING LoadRoomsAndSubRooms({2}) for {0} - {1:0.000}", _mandator.Name, timeSinceLastCheckTotalSeconds, codekey);
				// A fresh dictionary is filled, and FillSubRooms then attaches sub-rooms to these
				// new Room objects.
				_roomsByCodekey = new Dictionary<string, Room>();
				_resourceBundlesDatabase = ResourceBundlesDatabase.GetResourceBundlesDatabase(_mandator.Id);
				_defaultRoomCodekey = null;
				FillRooms();
				FillSubRooms();
			}
			finally
			{
				_fillRoomsMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// check whether subrooms loading is needed if this.checkThreshold time has passed since rooms were loaded for the last time
		/// </summary>
		public void CheckAndLoadSubRooms()
		{
			try
			{
				_fillRoomsMutex.WaitOne();

				var now = DateTime.Now;
				var timeSinceLastCheck = now.Subtract(_lastCheckSubRooms);
				var timeSinceLastCheckTotalSeconds = timeSinceLastCheck.TotalSeconds;

				if (timeSinceLastCheckTotalSeconds < _configCachingTimeSeconds)
				{
					return;
				}

				// reset the invalidation time
				_lastCheckSubRooms = DateTime.Now;
				log.DebugFormat("TRYING CheckAndLoadSubRooms for {0} - {1:0.000}", _mandator.Name, timeSinceLastCheckTotalSeconds);

				var hasMandatorSpecific = false;

				if (!_mandator.IsDefault)
				{
					hasMandatorSpecific |= BOMandator.DefaultMandator.HasChangedXConfig("LearnerSubRooms.config");
				}

				// Existing sub-rooms are not cleared before this reload; entries are replaced by
				// codekey and removed only by remove entries.
				if (!hasMandatorSpecific && _roomsByCodekey != null && !_mandator.HasChangedXConfig("LearnerSubRooms.config"))
				{
					return;
				}

				log.DebugFormat("DOING CheckAndLoadSubRooms for {0} - {1:0.000}", _mandator.Name, timeSinceLastCheckTotalSeconds);
				FillSubRooms();
			}
			finally
			{
				_fillRoomsMutex.ReleaseMutex();
			}
		}

		private void FillRooms()
		{
			// The default mandator loads only its own file; any other mandator starts from the
			// default file and overlays its own.
			if (!_mandator.IsDefault)
			{
				XDocument defaultMandantLearnerRooms = BOMandator.DefaultMandator.LearnerRoomsConfig;
				LoadRoomsFile(defaultMandantLearnerRooms, "default/LearnerRooms.config");
			}

			if (_mandator.HasLearnerRoomsConfig)
			{
				XDocument mandantLearnerRooms = _mandator.LearnerRoomsConfig;
				LoadRoomsFile(mandantLearnerRooms, string.Format("{0}/LearnerRooms.config", _mandator.Name));
			}
		}

		private void LoadRoomsFile(XDocument rooms, string fileName)
		{
			foreach (XElement roomElement in rooms.Element("rooms").Elements())
			{
				string roomName = roomElement.Name.LocalName;
				switch (roomName)
				{
					// Clears everything loaded so far, including rooms from the default mandator's
					// file, so a mandator file can start from scratch.
					case "removeall":
						log.Debug("Removed all rooms");
						_roomsByCodekey.Clear();
						_defaultRoomCodekey = null;
						break;
					case "include":
						// An included file is processed recursively at this position, so later
						// entries can override its rooms; a missing file only logs a warning.
						var roomsFile = roomElement.Attribute("file").Value;
						var rooms2 = _mandator.GetXConfig(roomsFile);
						if (rooms2 == null)
						{
							log.WarnFormat("Cannot include {0} for mandator {1}", roomsFile, _mandator.Name);
						}
						else
						{
							LoadRoomsFile(rooms2, roomsFile);
						}
						break;
					case "room":
						// bool.Parse accepts only true or false text and throws FormatException
						// otherwise; a remove entry without a codekey is skipped.
						if (roomElement.Attribute("remove") != null && bool.Parse(roomElement.Attribute("remove").Value))
						{
							if (roomElement.Attribute("codekey") == null)
							{
								continue;
							}
							var room = roomElement.Attribute("codekey").Value;
							if (_roomsByCodekey.ContainsKey(room))
							{
								_roomsByCodekey.Remove(room);
							}
						}
						else
						{
							Room tmpRoom = new Room(this, roomElement);

							// A room with an existing codekey replaces the earlier one, which is
							// how mandator files override default rooms.
							_roomsByCodekey[tmpRoom.Codekey] = tmpRoom;
							if (tmpRoom.IsSearchResult)
							{
								if (tmpRoom.IsBranded)
								{
									_searchResultRoomBranded = tmpRoom;
								}
								else
								{
									_searchResultRoom = tmpRoom;
								}
							}
							// The first room loaded becomes the default until a room marked
							// isDefault appears, and the last such room wins. Example: A,
							// B(isDefault), C(isDefault) gives C.
							if (tmpRoom.IsDefault || (_defaultRoomCodekey == null))
								_defaultRoomCodekey = tmpRoom.Codekey;
						}
						break;
				}
			}
		}

		private void FillSubRooms()
		{
			if (!_mandator.IsDefault)
			{
				XDocument defaultMandantLearnerSubRooms = BOMandator.DefaultMandator.LearnerSubRoomsConfig;
				LoadSubRoomsFile(defaultMandantLearnerSubRooms, "default/LearnerSubRooms.config");
			}

			if (_mandator.HasLearnerSubRoomsConfig)
			{
				XDocument mandantLearnerSubRooms = _mandator.LearnerSubRoomsConfig;
				LoadSubRoomsFile(mandantLearnerSubRooms, string.Format("{0}/LearnerSubRooms.config", _mandator.Name));
			}
		}

		private void LoadSubRoomsFile(XDocument rooms, string fileName)
		{
			foreach (XElement roomElement in rooms.Element("rooms").Elements())
			{
				string roomName = roomElement.Name.LocalName;
				switch (roomName)
				{
					case "include":
						var roomsFile = roomElement.Attribute("file").Value;
						var rooms2 = _mandator.GetXConfig(roomsFile);
						if (rooms2 == null)
						{
							log.WarnFormat("Cannot include {0} for mandator {1}", roomsFile, _mandator.Name);
						}
						else
						{
							LoadSubRoomsFile(rooms2, roomsFile);
						}
						break;
					case "room":
						// A room element without a codekey aborts the whole sub-room load with an
						// exception.
						if (roomElement.Attribute("codekey") == null)
						{
							throw new Exception(string.Format("no codekey definied for subroom parent element ({0})!", roomElement.Value));
						}
						// This re-enters the indexer on the same thread while the mutex is held,
						// which the mutex allows. Unknown parents are only logged and skipped.
						var parentRoom = this[roomElement.Attribute("codekey").Value];
						if (parentRoom != null)
						{
							foreach (var n in roomElement.Elements())
							{
								// Only child elements named subroom count; other children are
								// ignored.
								if (n.NodeType == System.Xml.XmlNodeType.Element && n.Name.LocalName.Equals("subroom"))
								{
									if (n.Attribute("remove") != null && bool.Parse(n.Attribute("remove").Value))
									{
										var codekey = n.Attribute("codekey").Value;
										parentRoom.RemoveSubRoom(codekey);
									}
									else
									{
										SubRoom subRoom = new SubRoom(parentRoom, n);
										parentRoom.AddSubRoom(subRoom.Codekey, subRoom);
									}
								}
							}
						}
						else
						{
							log.DebugFormat("Not adding subrooms for room {0} as it is not available in current mandator configuration", roomElement.Attribute("codekey").Value);
						}
						break;
				}
			}
		}

		public Room this[string codekey]
		{
			get
			{
				try
				{
					_fillRoomsMutex.WaitOne();
					LoadRoomsAndSubRooms(codekey);
					// A null codekey selects the default room, read after the load so that it
					// reflects the current config.
					if (codekey == null)
					{
						codekey = _defaultRoomCodekey;
					}
					if (_roomsByCodekey.ContainsKey(codekey))
					{
						return _roomsByCodekey[codekey];
					}

					return null;
				}
				finally
				{
					_fillRoomsMutex.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// Loads only when nothing has ever been loaded. Later reads return the current dictionary
		/// without taking the mutex and without the interval check the indexer performs.
		/// </summary>
		public Dictionary<string, Room> RoomDictionary
		{
			get
			{
				// ensure that the rooms have been loaded already 
				// as there might not have been requested any codekey of a specific room yet
				if (_roomsByCodekey == null)
				{
					LoadRoomsAndSubRooms("");
				}

				return _roomsByCodekey;
			}
		}

		public Room DefaultRoom
		{
			get
			{
				// Goes through the indexer, so it triggers the change check. When no default is
				// known yet, the null key makes the indexer load first and then pick the default.
				return this[_defaultRoomCodekey];
			}
		}

		public Room SearchResultRoom
		{
			get
			{
				// Not loaded on demand: this stays null until some other access has loaded rooms
				// that include a search-result room.
				return _searchResultRoom;
			}
		}

		public Room SearchResultRoomBranded
		{
			get
			{
				return _searchResultRoomBranded;
			}
		}

		public bool IsRoomAvailable(string roomCodekey)
		{
			return IsRoomAvailable(null, roomCodekey);
		}

		public bool IsRoomAvailable(AppUser user, string roomCodekey)
		{
			var room = this[roomCodekey];

			if (room == null)
			{
				return false;
			}

			// With a null user, only the room's existence is checked, not the user's exclusions.
			return (user == null || room.IsAccessibleForUser(user));
		}

		public bool IsRoomAvailable(AppUser user, string roomCodekey, string subRoomCodekey)
		{
			if (!IsRoomAvailable(user, roomCodekey))
			{
				return false;
			}

			// A null or empty sub-room key means the room alone decides the result.
			if (String.IsNullOrEmpty(subRoomCodekey))
			{
				return true;
			}

			var subRoom = this[roomCodekey].GetSubRoom(subRoomCodekey);

			if (subRoom == null)
			{
				return false;
			}

			return (user == null || subRoom.IsAccessibleForUser(user));
		}

		/// <summary>
		/// This method looks for the first accessible room for the given user.
		/// Note that the result might be invalid.
		/// </summary>
		/// <param name="appUser">The user for whom the accessible room should be found.</param>
		/// <returns>A Room object contained in the rooms config.</returns>
		public Room GetFirstAccesibleRoomForUser(AppUser appUser)
		{
			foreach (Room room in RoomDictionary.Values)
			{
				if (room.IsAccessibleForUser(appUser))
				{
					// A container room defers to the menu manager for its first child. If the
					// manager finds none or raises ApplicationException, the search moves on to
					// the next room.
					if (room.IsRoomContainer)
					{
						try
						{
							Room containedRoom = this.Mandator.MenuManager.GetFirstChildRoom(room, appUser);
							if (containedRoom != null)
							{
								return containedRoom;
							}
						}
						catch (ApplicationException e)
						{
							log.Debug(string.Format("Could not find a child room (due to db-configuration) for {0} - trying more", room.Codekey), e);
						}
					}
					else
					{
						return room;
					}
				}
			}
			return null;
		}

		internal string ResourceStringDatabase(AppUser appUser, string key)
		{
			// The mandator's database bundle for the user's language takes precedence; otherwise
			// the user's own resource string for the key is used.
			if (_resourceBundlesDatabase != null && _resourceBundlesDatabase.Contains(appUser.LanguageId, key))
			{
				return _resourceBundlesDatabase.GetString(appUser.LanguageId, key);
			}
			else
			{
				return appUser.ResourceString(key);
			}
		}
	}
}
