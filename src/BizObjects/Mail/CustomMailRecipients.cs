/*
 * Collects mail recipients grouped first by a reason-code key and then by MailRecipientType.
 * Adding and merging skip recipients that MailRecipientComparer.UserIdOrEmailComparer treats as
 * equal to ones already listed. Recipients may be added with only a user id;
 * FillOutIdOnlyRecipientDetails later swaps them for full records fetched in one batch through
 * MailData, which defaults to a BOMail instance.
 */
using System;
using Veldabex.Core.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    [Serializable]
    [ComVisible(true)]
    public class CustomMailRecipients : Dictionary<string, Dictionary<MailRecipientType, List<MailRecipient>>>
    {
        private IMailData _mailData;
        /// <summary>
        /// The instance is created lazily on first read, so a value assigned through the setter
        /// beforehand replaces the BOMail default.
        /// </summary>
        public IMailData MailData
        {
            get
            {
                if (_mailData == null)
                    _mailData = new BOMail();
                return _mailData;
            }
            set
            {
                _mailData = value;
            }
        }

        /// <summary>
        /// Wraps the id in a MailRecipient with no email, to be resolved later by
        /// FillOutIdOnlyRecipientDetails.
        /// </summary>
        public void AddUniqueRecipientByUserId(string reasonCodeKey, MailRecipientType recipientType, int userId)
        {
            AddUniqueRecipients(reasonCodeKey, recipientType, new[] { new MailRecipient{ UserId = userId } });
        }
        
        /// <summary>
        /// Creates the reason-code entry and the type list when they are missing, so an empty
        /// recipients sequence still leaves an empty list behind.
        /// </summary>
        public void AddUniqueRecipients(string reasonCodeKey, MailRecipientType recipientType, IEnumerable<MailRecipient> recipients)
        {
            if (!ContainsKey(reasonCodeKey))
                Add(reasonCodeKey, new Dictionary<MailRecipientType, List<MailRecipient>>());
            if (!this[reasonCodeKey].ContainsKey(recipientType))
                this[reasonCodeKey].Add(recipientType, new List<MailRecipient>());

            // Except compares with UserIdOrEmailComparer and also drops repeats within the
            // incoming sequence: with existing [user 5] and incoming [5, 7, 7], only one recipient
            // with user 7 is added.
            var recipientsToAdd = recipients.Except(this[reasonCodeKey][recipientType], BizObjects.Comparers.MailRecipientComparer.UserIdOrEmailComparer);
            this[reasonCodeKey][recipientType].AddRange(recipientsToAdd);
        }

        /// <summary>
        /// Reason-code keys compare culture-invariantly, ignoring case.
        /// </summary>
        public CustomMailRecipients() : base(StringComparer.InvariantCultureIgnoreCase) { }

        public void FillOutIdOnlyRecipientDetails()
        {
            // Only recipients with a non-zero UserId and no email are looked up, across every
            // reason and type.
            var idOnlyRecipients = GetAllRecipients()
                .Where(recipient => recipient.UserId != 0 && string.IsNullOrEmpty(recipient.Email))
                .ToList();

            // ToDictionary throws ArgumentException if the lookup returns two records with the
            // same UserId.
            var recipientInfo = MailData.GetMailRecipientsForUserIds(idOnlyRecipients.Select(r => r.UserId))
                .ToDictionary(k => k.UserId, v => v);

            foreach (var reasonCodeKey in Keys)
            {
                foreach (var recipientTypeKey in this[reasonCodeKey].Keys)
                {
                    var recipientList = this[reasonCodeKey][recipientTypeKey];
                    List<int> userIdsWithoutEmail = new List<int>();

                    for (int r = 0; r < recipientList.Count; r++)
                    {
                        var recipient = recipientList[r];
                        if (string.IsNullOrEmpty(recipient.Email))
                        {
                            MailRecipient recipientInfoForRecipient;
                            // A found record replaces the whole entry in place, not just its
                            // email.
                            if(recipientInfo.TryGetValue(recipient.UserId, out recipientInfoForRecipient))
                                recipientList[r] = recipientInfoForRecipient;
                            else
                                userIdsWithoutEmail.Add(recipient.UserId);
                        }
                    }

                    // Unresolved ids are removed only after the loop, so indexes stay valid while
                    // entries are being replaced.
                    recipientList.RemoveAll(r => userIdsWithoutEmail.Contains(r.UserId));
                }
            }
        }

        /// <summary>
        /// Merges <paramref name="recipientsToMerge"/> to the recipient collection without duplicates
        /// </summary>
        public void MergeCustomRecipients(CustomMailRecipients recipientsToMerge)
        {
            if(recipientsToMerge == null)
                return;
            
            foreach (var recipientTokenKey in recipientsToMerge.Keys)
            {
                if (!ContainsKey(recipientTokenKey))
                {
                    // When this collection lacks the reason key, it takes the incoming inner
                    // dictionary object itself, so both collections share it and later changes
                    // show in both.
                    Add(recipientTokenKey, recipientsToMerge[recipientTokenKey]);
                    continue;  
                }
                
                foreach (var recipient in recipientsToMerge[recipientTokenKey])
                {
                    if (!this[recipientTokenKey].ContainsKey(recipient.Key))
                    {
                        this[recipientTokenKey].Add(recipient.Key, recipient.Value);
                        continue;
                    }

                    var currentRecipients = this[recipientTokenKey][recipient.Key];
                    // For an existing type list, only incoming recipients not already present
                    // under UserIdOrEmailComparer are appended.
                    currentRecipients.AddRange(
                        recipient.Value.Where(r => !currentRecipients.Contains(r, BizObjects.Comparers.MailRecipientComparer.UserIdOrEmailComparer))
                        );
                }
            }
        }

        /// <summary>
        /// Flattens the reason and type levels into one lazy sequence of recipients.
        /// </summary>
        private IEnumerable<MailRecipient> GetAllRecipients()
        {
            return this.SelectMany(reason => reason.Value)
                    .SelectMany(recipientType => recipientType.Value);
        }
    }
}
