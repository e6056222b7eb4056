/*
 * Carries the name of a failed stored procedure and its return value as an exception that survives
 * serialization. The constructors set the two fields once. The serialization constructor reads
 * them back under the same keys that GetObjectData writes, so those keys must change together.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Veldabex.BizObjects.Exceptions
{
    /// <summary>
    /// Thrown when a stored procedure returns an error code.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class DatabaseException : Exception
    {
        private readonly string _storedProcedure;
        private readonly int _errorCode;

        /// <summary>
        /// Builds the default message from both values, e.g. "sp_Save" with -1 gives "Stored
        /// procedure 'sp_Save' failed with return value -1.".
        /// </summary>
        public DatabaseException(string storedProcedure, int errorCode)
            : this(string.Format("Stored procedure '{0}' failed with return value {1}.", storedProcedure, errorCode), storedProcedure, errorCode)
        {
        }

        public DatabaseException(string message, string storedProcedure, int errorCode)
            : base(message)
        {
            _storedProcedure = storedProcedure;
            _errorCode = errorCode;
        }

        protected DatabaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _storedProcedure = info.GetString("StoredProcedure");
            _errorCode = info.GetInt32("ErrorCode");
        }

        /// <summary>Name of the stored procedure that failed.</summary>
        public string StoredProcedure
        {
            get { return _storedProcedure; }
        }

        /// <summary>Return value of the stored procedure.</summary>
        public int ErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>
        /// Calls the base first so the message and stack data are stored, then adds both fields
        /// under the keys the protected constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("StoredProcedure", _storedProcedure);
            info.AddValue("ErrorCode", _errorCode);
        }
    }
}
