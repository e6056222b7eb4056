using System;

namespace Veldabex.Scorm
{
    /// <summary>
    /// A SCORM 1.2 run-time error: the error code the LMS reports to the SCO (LMSGetLastError)
    /// and the diagnostic text (LMSGetDiagnostic).
    /// </summary>
    internal class ScormException : Exception
    {
        private readonly int _iSCORMError;

        internal ScormException(int iSCORMError, string strMessage, string strDiagnostic)
            : base(string.IsNullOrEmpty(strDiagnostic) ? strMessage : strMessage + ": " + strDiagnostic)
        {
            _iSCORMError = iSCORMError;
        }

        internal int GetSCORMError
        {
            get { return _iSCORMError; }
        }
    }
}
