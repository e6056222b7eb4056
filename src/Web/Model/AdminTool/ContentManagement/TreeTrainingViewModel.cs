/*
 * Holds the filter settings for a training tree view: title id, mandator, workflow type, archived
 * flag, training type and department. Every property is plain storage except TrainingTitle, which
 * treats an empty id as unset.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    [ComVisible(true)]
    public class TreeTrainingViewModel
    {
        private Guid? _trainingTitle_id;
        private Guid? _mandator_id;
        /// <summary>
        /// Starts as WorkflowType.All, so an unset workflow selects All.
        /// </summary>
        private Veldabex.BizObjects.BOTraining.WorkflowType _workflow = Veldabex.BizObjects.BOTraining.WorkflowType.All;
        private bool _archived;

        /// <summary>
        /// The getter returns null for both an unset id and Guid.Empty. The setter stores values
        /// unchanged, so a stored Guid.Empty is never read back.
        /// </summary>
        public Guid? TrainingTitle {
            get
            {
                if (_trainingTitle_id == null)
                    return null;

                if (_trainingTitle_id.Value.Equals(Guid.Empty))
                    return null;

                return this._trainingTitle_id;
            }
            set
            {
                this._trainingTitle_id = value;
            }
        }
        public bool Archived
        {
            get { return _archived; }
            set { _archived = value; }
        }
        public Veldabex.BizObjects.BOTraining.WorkflowType Workflow
        {
            get { return _workflow; }
            set { _workflow = value; }
        }

        public Guid? MandatorId { get => _mandator_id; set => _mandator_id = value; }
        public int? TrainingType { get; set; }
        public string Department { get; set; }
    }
}
