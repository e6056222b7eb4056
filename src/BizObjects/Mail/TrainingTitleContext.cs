/*
 * Holds the mandator, training title and executing user for a training-title mail and exposes them
 * as both ITrainingTitleContext and ICoordinatedMailContext, with the title ID also serving as the
 * item ID.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail {
    [ComVisible(true)]
    public class TrainingTitleContext : ITrainingTitleContext, ICoordinatedMailContext {
        private Mandator _mandator;
        private Guid _mandatorId;
        private Guid _id;
        private string _title;
        private string _userName;
        private int _userId;

        private TrainingTitleContext() { }

        public TrainingTitleContext(Guid mandatorId, Guid id, string title, string username, int userId) {
            _mandatorId = mandatorId;
            _id = id;
            _title = title;
            _userName = username;
            _userId = userId;
        }

        public Guid TrainintTitleId {
            get { return _id; }
        }

        public string Title {
            get { return _title; }
        }

        public string UserName {
            get { return _userName; }
        }

        public Guid ItemId {
            get { return _id; }
        }

        public Guid MandatorId {
            get { return _mandatorId; }
        }

        public int ExecutingUserId {
            get { return _userId;  }
        }

        /// <summary>
        /// Always returns null and the setter discards values, so CoordinatedMailSender's filling
        /// in of basic details has no effect and the message gets null affected-user details.
        /// </summary>
        public UserBasicDetails AffectedUserDetails {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Always null, so CoordinatedMailSender sets no send date on the message.
        /// </summary>
        public DateTime? DateToSend {
            get { return null; }
        }

        /// <summary>
        /// Loads the mandator on the first call and reuses the cached instance for later lookups.
        /// </summary>
        public string ResourceLookup(int languageId, string resourceKey) {
            if (_mandator == null)
                _mandator = BOMandator.GetMandator(_mandatorId);
            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
