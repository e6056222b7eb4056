using System;

namespace Veldabex.Scorm
{
    /// <summary>
    /// A SCORM data model element as defined in tblSCORMVariable, e.g. "cmi.core.lesson_status" or
    /// "cmi.objectives.n.score.raw" (array indices stand as "n").
    /// </summary>
    internal class ScormVariable
    {
        private readonly ScormType _oType;
        private readonly string _strName;
        private readonly Guid _guidID;
        private readonly byte _bArray;
        private readonly bool _bAllowEmpty;
        private readonly bool _bAllowRead;
        private readonly bool _bAllowWrite;
        private readonly bool _bScopeIsTheme;
        private readonly Guid _guidLOMID;
        private readonly string _strInitialValue;

        internal ScormVariable(ScormType oType, string strName, Guid guidID, byte bArray, bool bAllowEmpty,
            bool bAllowRead, bool bAllowWrite, bool bScopeIsTheme, Guid guidLOMID, string strInitialValue)
        {
            _oType = oType;
            _strName = strName;
            _guidID = guidID;
            _bArray = bArray;
            _bAllowEmpty = bAllowEmpty;
            _bAllowRead = bAllowRead;
            _bAllowWrite = bAllowWrite;
            _bScopeIsTheme = bScopeIsTheme;
            _guidLOMID = guidLOMID;
            _strInitialValue = strInitialValue;
        }

        internal ScormType Type { get { return _oType; } }

        /// <summary>Full name, e.g. "cmi.core._children".</summary>
        internal string Name { get { return _strName; } }

        internal Guid ID { get { return _guidID; } }

        /// <summary>Not 0 if the element lies within an array (its name contains an index "n").</summary>
        internal byte Array { get { return _bArray; } }

        internal bool AllowEmpty { get { return _bAllowEmpty; } }

        internal bool AllowRead { get { return _bAllowRead; } }

        internal bool AllowWrite { get { return _bAllowWrite; } }

        /// <summary>The value is kept per theme (course), not per SCO.</summary>
        internal bool ScopeIsTheme { get { return _bScopeIsTheme; } }

        /// <summary>The LOM metadata element the value is read from (Guid.Empty if none).</summary>
        internal Guid LOMID { get { return _guidLOMID; } }

        internal string InitialValue { get { return _strInitialValue; } }

        /// <summary>Last part of the name, e.g. "_children" of "cmi.core._children".</summary>
        internal string VariableName
        {
            get
            {
                int iPos = _strName.LastIndexOf('.');
                return -1 == iPos ? _strName : _strName.Substring(iPos + 1);
            }
        }

        /// <summary>The name without its last part, e.g. "cmi.core" of "cmi.core._children".</summary>
        internal string NameSpace
        {
            get
            {
                int iPos = _strName.LastIndexOf('.');
                return -1 == iPos ? string.Empty : _strName.Substring(0, iPos);
            }
        }

        /// <summary>The keywords _children, _count and _version.</summary>
        internal bool IsKeyWord
        {
            get { return VariableName.StartsWith("_", StringComparison.Ordinal); }
        }

        internal void ValidateRead()
        {
            if (!AllowRead)
            {
                throw ScormError.MakeException(ScormError.ELEMENT_IS_WRITE_ONLY, Name);
            }
        }

        internal void ValidateWrite()
        {
            if (IsKeyWord)
            {
                throw ScormError.MakeException(ScormError.INVALID_SET_VALUE_KEYWORD, Name);
            }
            if (!AllowWrite)
            {
                throw ScormError.MakeException(ScormError.ELEMENT_IS_READ_ONLY, Name);
            }
        }
    }
}
