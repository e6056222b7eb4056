using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// The learner desktop's navigation of the mandator (menu and rooms, configured in LearnerMenu.config and LearnerRooms.config).
	/// </summary>
	public partial class Mandator
	{
		private MenuManager _menuManager;
		private Rooms _rooms;

		public MenuManager MenuManager
		{
			get
			{
				if (_menuManager == null)
				{
					lock (_lock)
					{
						if (_menuManager == null)
						{
							_menuManager = new MenuManager(this);
						}
					}
				}
				return _menuManager;
			}
		}

		public Rooms Rooms
		{
			get
			{
				if (_rooms == null)
				{
					lock (_lock)
					{
						if (_rooms == null)
						{
							_rooms = new Rooms(this);
						}
					}
				}
				return _rooms;
			}
		}
	}
}
