/*
 * Describes one target group condition: a Guid id, a title, a field name, and optional start and
 * end positions that are null when unset. Values are set through the constructor or the setters.
 * Clone returns a copy with the same values under a new id.
 */
using System;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable()]
    public class TargetGroupCondition
        : ICloneable
    {

	#region Member

        private Guid _id;

        private string _title;

        private string _fieldName;

        /// <summary>
        /// Null means no start position is given; FieldEnd likewise stays null when there is no
        /// end.
        /// </summary>
        private int? _fieldStart;

        private int? _fieldEnd;

        #endregion

	#region Properties

        public Guid Id
        {
            get { return _id; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        public int? FieldStart
        {
            get { return _fieldStart; }
            set { _fieldStart = value; }
        }

        public int? FieldEnd
        {
            get { return _fieldEnd; }
            set { _fieldEnd = value; }
        }

        #endregion

        #region Constructor

        public TargetGroupCondition(Guid id, string title, string fieldName, int? fieldStart, int? fieldEnd)
        {
            _id = id;
            _title = title;
            _fieldName = fieldName;
            _fieldStart = fieldStart;
            _fieldEnd = fieldEnd;
        }

        #endregion
        #region Copy Constructor
        public TargetGroupCondition(TargetGroupCondition that)
        {
            // A fresh id is assigned while the title, field name and positions are copied; strings
            // and nullable ints are immutable, so the copy shares nothing that can change.
            this._id = Guid.NewGuid();
            this._title = that.Title;
            this._fieldName = that.FieldName;
            this._fieldStart = that.FieldStart;
            this._fieldEnd = that.FieldEnd;

        }
        #endregion

        #region Implementation of IClonable
        ///<summary>
        ///Creates a deep copy of this <see cref="TargetGroupCondition" /> object.
        ///</summary>
        ///<returns>
        ///Deep copy of the <see cref="TargetGroupCondition" /> object.
        ///</returns>
        public object Clone()
        {
            return new TargetGroupCondition(this);
        }
        #endregion
        
	}
}
