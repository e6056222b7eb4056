/*
 * Describes one condition on a user field inside a query node, with the field name, type,
 * operator, comparison value, an optional start/end range and an optional SQL date style. It helps
 * build SQL: FieldTypeCastQuery gives the column expression to compare and ValueQuotesRequired
 * says whether the value needs quotes. Clone copies all settings under a fresh id.
 */
using System;
using Veldabex.Utils;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserCondition : ICloneable
    {
        private Guid _id;
        private String _fieldName;
        private FieldType _fieldType;
        private int? _fieldStart;
        private int? _fieldEnd;
        private String _conditionOperator;
        private String _value;
        /// <summary>
        /// SQL Server CONVERT style number for date custom attributes; null means the default
        /// conversion.
        /// </summary>
        private int? _dateSqlFormatter = null;

        public Guid Id => _id;

        public String FieldName
        {
            get
            {
                return _fieldName;
            }

            set
            {
                _fieldName = value;
            }
        }

        public FieldType FieldType
        {
            get
            {
                return _fieldType;
            }
            set
            {
                _fieldType = value;
            }
        }

        /// <summary>
        /// Built-in fields are used as the bare column name. customattribute columns are wrapped in
        /// a cast chosen by FieldType, so they can be compared as numbers, dates or text.
        /// </summary>
        public String FieldTypeCastQuery
        {
            get
            {
                string targetType = "";
                if (!FieldName.StartsWith("customattribute", StringComparison.CurrentCultureIgnoreCase)) 
                    return FieldName;
                switch (FieldType)
                {
                    case FieldType.Boolean:
                    case FieldType.Number:
                        targetType = "INT";
                        // For example "customattribute2" as Number gives CASE WHEN
                        // ISNUMERIC(customattribute2) = 1 THEN CONVERT(INT, customattribute2) ELSE
                        // 0 END, so non-numeric values compare as 0. Boolean is handled the same
                        // way.
                        targetType = $"CASE WHEN ISNUMERIC({FieldName}) = 1 THEN CONVERT(INT, {FieldName}) ELSE 0 END";
                        break;
                    case FieldType.Date:
                        // Dates are converted with the configured style when one is set and then
                        // formatted as ISO-like text, so they compare as sortable strings.
                        if (DateSqlFormatter != null)
                            targetType = $"FORMAT(CONVERT(DATETIME,{FieldName}, {DateSqlFormatter.ToString()}), N'yyyy-MM-ddTHH:mm:ss')";
                        else
                            targetType = $"FORMAT(CONVERT(DATETIME,{FieldName}), N'yyyy-MM-ddTHH:mm:ss')";
                        break;
                    default:
                        // String, Unknown and any other type compare as text, truncated to 64
                        // characters.
                        targetType = $"CONVERT(NVARCHAR(64),{FieldName})";
                        break;
                }

                return targetType;
            }
        }

        /// <summary>
        /// Only Boolean and Number values go into SQL unquoted; every other type, Unknown included,
        /// is quoted.
        /// </summary>
        public bool ValueQuotesRequired
        {
            get
            {
                switch (FieldType)
                {
                    case FieldType.Boolean:
                    case FieldType.Number:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public int? FieldStart
        {
            get
            {
                return _fieldStart;
            }
            set
            {
                _fieldStart = value;
            }
        }

        public int? FieldEnd
        {
            get
            {
                return _fieldEnd;
            }
            set
            {
                _fieldEnd = value;
            }
        }

        public String ConditionOperator
        {
            get
            {
                return _conditionOperator;
            }
            set
            {
                _conditionOperator = value;
            }
        }

        public String Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public int? DateSqlFormatter
        {
            get
            {
                return _dateSqlFormatter;
            }
            set
            {
                _dateSqlFormatter = value;
            }
        }

        /// <summary>
        /// Leaves DateSqlFormatter null, so date casts use the default conversion.
        /// </summary>
        public UserCondition(Guid id, String fieldName, FieldType fieldType, String conditionOperator, String value, int? fieldStart, int? fieldEnd)
        {
            _id = id;
            _fieldName = fieldName;
            _fieldType = fieldType;
            _conditionOperator = conditionOperator;
            _value = value;
            _fieldStart = fieldStart;
            _fieldEnd = fieldEnd;
        }

        public UserCondition(Guid id, String fieldName, FieldType fieldType, String conditionOperator, String value, int? fieldStart, int? fieldEnd, int? dateSqlFormatter)
        {
            _id = id;
            _fieldName = fieldName;
            _fieldType = fieldType;
            _conditionOperator = conditionOperator;
            _value = value;
            _fieldStart = fieldStart;
            _fieldEnd = fieldEnd;
            _dateSqlFormatter = dateSqlFormatter;
        }

        /// <summary>
        /// The copy gets a new Guid, so it is treated as a distinct condition when saved.
        /// </summary>
        public Object Clone()
        {
            return new UserCondition(Guid.NewGuid(), _fieldName, _fieldType, _conditionOperator, _value, _fieldStart, _fieldEnd, _dateSqlFormatter);
        }
    }
}
