/*
 * Groups a list of target group conditions under a Guid and supports lookup by condition id and
 * deep copying. The constructor keeps the list passed to it as is, while the copy constructor
 * builds a new list of cloned conditions under a new id.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable()]
    public class TargetGroup
        : ICloneable
    {

    #region Member

        Guid _id;

        List<TargetGroupCondition> _conditions;

        #endregion

    #region Properties

        public Guid Id
        {
            get { return _id; }
        }

        public List<TargetGroupCondition> Conditions
        {
            get { return _conditions; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the caller's list object directly, so both sides see later changes to it.
        /// </summary>
        public TargetGroup(List<TargetGroupCondition> conditions, Guid id)
        {
            _conditions = conditions;
            _id = id;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gibt die TargetGroupCondition anhand ihrer Id zurück.
        /// </summary>
        /// <param name="conditionId">Id der TargetGroupCondition</param>
        public TargetGroupCondition GetConditionById(Guid conditionId)
        {
            // Linear scan that returns the first condition with that id, or null when none
            // matches.
            foreach (var condition in this.Conditions)
            {
                if (condition.Id == conditionId) return condition;

            }
            return null;
        }
        #endregion

        #region Copy Constructor
        public TargetGroup(TargetGroup that)
        {
            // The copy gets a new id, and each TargetGroupCondition clone also gets its own new
            // id, so no id of the source repeats in the copy.
            this._id = Guid.NewGuid();
            this._conditions = new List<TargetGroupCondition>();


            foreach (var item in that.Conditions)
            {
                this._conditions.Add(item.Clone() as TargetGroupCondition);
            }
           
        }
        #endregion

        #region Implementation of IClonable
        ///<summary>
        ///Creates a deep copy of this <see cref="TargetGroup" /> object.
        ///</summary>
        ///<returns>
        ///Deep copy of the <see cref="TargetGroup" /> object.
        ///</returns>
        public object Clone()
        {
            return new TargetGroup(this);
        }
        #endregion
        
	}
}
