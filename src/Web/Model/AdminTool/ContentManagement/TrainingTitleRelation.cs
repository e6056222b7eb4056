/*
 * Carries one related training title: its identifier, title text and whether it is related, marked
 * serializable and COM-visible.
 */
using System;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible( true )]
    public class TrainingTitleRelation
    {
        public Guid RelatedId { get; set; }
        public string RelatedTitle { get; set; }
        public bool IsRelated { get; set; }        

        /// <summary>
        /// Leaves the properties at their defaults (an empty Guid, a null title and false) for
        /// callers to set afterward.
        /// </summary>
        public TrainingTitleRelation() { }

        public TrainingTitleRelation( Guid relatedId, string relatedTitle, bool isRelated ) 
        {
            this.RelatedId = relatedId;
            this.RelatedTitle = relatedTitle;
            this.IsRelated = isRelated;
        }
    }
}
