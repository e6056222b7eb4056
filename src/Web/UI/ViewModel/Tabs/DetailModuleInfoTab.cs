/*
 * Describes the module details tab and its property set. Visibility comes from a static delegate
 * that Visible returns, and the getter throws while it is unset.
 */
using System;
using Veldabex.Core.Properties;
using Veldabex.Web.UI.ViewModel;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DetailModuleInfoTab : ItemInfoTab
	{
		private static Func<bool> _checkCondition;

		public DetailModuleInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Details";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ModuleDetails.ascx";
		}

		public static Func<bool> Visible
		{
			get
			{
				if (_checkCondition != null)
				{
					return _checkCondition;
				}

				throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
			}
			set { _checkCondition = value; }
		}

		/// <summary>
		/// Extends the shared detail set: the base constructor runs first and creates TrainerInfo,
		/// TutorInfo and CodeKey. This constructor then adds the learning target, participant,
		/// trainer and course unit wrappers.
		/// </summary>
		public class Properties : BaseDetailItemProperties
		{
			public Properties()
			{
				LearningTarget = new MultilinePropertyValue();
				Participants = new StringPropertyValue();
				Trainers = new StringPropertyValue();
				CourseUnits = new StringPropertyValue();
			}
			public MultilinePropertyValue LearningTarget { get; set; }
			public StringPropertyValue Participants { get; set; }
			public StringPropertyValue Trainers { get; set; }
			public StringPropertyValue CourseUnits { get; set; }
		}
	}
}
