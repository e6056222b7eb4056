/*
 * Extends the item booking context with training-specific data: training details, a training mail
 * recipient, organisation unit, mandator, send date and hybrid participation. Constructor
 * arguments are used as given. Training data, mail recipient and mandator that are left null are
 * loaded from BOTraining or BOMandator on first read and then cached. Resource lookups go through
 * the mandator, so they trigger its load.
 */
using System;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.TrainingActions;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.ItemBooking
{
	[ComVisible(true)]
	public class TrainingItemBookingContext : ItemBookingContext, ITrainingActionContext, ICoordinatedMailContext, ITrainingContext, IUrlRootContext
	{
		public string UrlRoot { get; set; }
		public IAppUser AppUser { get; }
		private TrainingActionContextData _trainingData;
		private MailRecipient _trainingMailRecipient;
		private Guid? _organisationUnitId;
		private Mandator _mandator;
		private DateTime? _dateToSend;

		public TrainingItemBookingContext(int userId,
			int userLanguageId,
			Guid itemId,
			BookingState userBookingState,
			IAppUser appUser,
			string reason,
			string expectations,
			BOTraining.OvernightOption overnightOption,
			TrainingActionContextData trainingData = null,
			MailRecipient trainingMailRecipient = null,
			Guid? organisationUnitId = null,
			Mandator mandator = null,
			DateTime? dateToSend = null,
			Guid? trainingId = null,
			Guid? organizerId = null,
			int? alternateManagerId = null)
			: base(userId, userLanguageId, itemId, userBookingState, appUser.MandantId, appUser.UserId, appUser.LogonName, reason, alternateManagerId)
		{
			// The base call already reads appUser's mandator id, user id and logon, so appUser
			// must be non-null. The MandatorId set there is replaced below when an explicit
			// mandator is given.
			AppUser = appUser;
			
			Expectations = expectations;
			OvernightOption = overnightOption;
			TrainingData = trainingData;
			MailRecipient = trainingMailRecipient;
			OrganisationUnitId = organisationUnitId;
			_dateToSend = dateToSend;

			if (mandator != null)
			{
				_mandator = mandator;
				MandatorId = mandator.Id;
			}
			else
			{
				MandatorId = appUser.MandantId;
			}

			TrainingId = trainingId;
			OrganizerId = organizerId;
		}

		public TrainingActionContextData TrainingData
		{
			get
			{
				if (_trainingData == null)
				{
					// Takes the result's Value directly without checking success; if that value is
					// null, the next read queries again.
					_trainingData = BOTraining.GetTrainingDataForActionContext(ItemId).Value;
				}
				return _trainingData;
			}

			private set
			{
				_trainingData = value;
			}
		}

		/// <summary>
		/// Declared anew rather than overriding, so code holding an ItemBookingContext-typed
		/// reference reads the base getter and its item-based lookup, not this training lookup.
		/// </summary>
		public MailRecipient MailRecipient
		{
			get
			{
				if (_trainingMailRecipient == null)
				{
					Result<MailRecipient> mailRecipientResult = BOTraining.GetTrainingMailRecipientData(this);
					if (mailRecipientResult.Success)
					{
						_trainingMailRecipient = mailRecipientResult.Value;
					}
				}
				return _trainingMailRecipient;
			}

			private set
			{
				_trainingMailRecipient = value;
			}
		}

		public Guid? OrganisationUnitId
		{
			get
			{
				return _organisationUnitId;
			}

			private set
			{
				_organisationUnitId = value;
			}
		}

		public UserBasicDetails AffectedUserDetails { get; set; }

		public Mandator Mandator
		{
			get
			{
				if (_mandator == null)
				{
					// Loaded by MandatorId, which the constructor already took from the explicit
					// mandator or from the app user.
					_mandator = BOMandator.GetMandator(MandatorId);
				}
				return _mandator;
			}
		}

		public DateTime? DateToSend => _dateToSend;

		public Guid? TrainingId { get; private set; }

		public Guid? OrganizerId { get; private set; }

		public BOTraining.HybridParticipation? HybridParticipation { get; set; }

		public string ResourceLookup(int languageId, string resourceKey)
		{
			return Mandator.ResourceString(languageId, resourceKey);
		}
	}
}
