/*
 * Base for video platform types, holding the platform id, whether videos are embedded, and a
 * display name. Subclasses extend ValidateModel with their own checks and may override
 * GetClientSafeCustomPropertiesJson, which returns its input unchanged here. Each static validator
 * returns a new list that is empty when the value passes, so callers can join results with
 * AddRange. Equality compares the exact runtime type plus all three values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using System.ComponentModel.DataAnnotations;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video
{
    [Serializable]
    public abstract class VideoPlatformTypeInfo
    {
        private VideoPlatformType _id;
        private bool _isEmbeddedSource;
        private string _name;

        public VideoPlatformType ID
        {
            get { return _id; }
            set
            {
                // Assigning the current value returns early without changing anything.
                if (value == _id)
                    return;

                _id = value;
            }
        }

        public bool IsEmbeddedSource
        {
            // IsEmbeddedSource has no setter and is fixed at construction.
            get { return _isEmbeddedSource; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value.Equals (_name))
                    return;
                _name = value;
            }
        }

        protected VideoPlatformTypeInfo(VideoPlatformType id, bool isEmbeddedSource, string name)
        {
            _id = id;
            _isEmbeddedSource = isEmbeddedSource;
            _name = name;
        }

        public virtual List<System.ComponentModel.DataAnnotations.ValidationResult> ValidateModel(VideoModel model, Func<string, string> resourceLookup)
        {
            var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            // Checks the platform id stored on the model's own PlatformTypeInfo, not this
            // instance's ID.
            validationResults.AddRange(ValidatePlatformType(model.PlatformTypeInfo.ID, resourceLookup));
            validationResults.AddRange(ValidateDuration(model.DurationSeconds, resourceLookup));

            return validationResults;
        }

        /// <summary>
        /// The base behaviour passes the stored JSON through unchanged; 3Q overrides it to keep
        /// server-only values away from clients.
        /// </summary>
        public virtual string GetClientSafeCustomPropertiesJson(string customPropertiesJson)
        {
            return customPropertiesJson;
        }

        /// <summary>
        /// Validates if a platform type is different from Unknown.
        /// </summary>
        /// <param name="platformType"></param>
        public static List<System.ComponentModel.DataAnnotations.ValidationResult> ValidatePlatformType(VideoPlatformType platformType, Func<string, string> resourceLookup)
        {
            if (platformType == VideoPlatformType.Unknown)
            {
                List<System.ComponentModel.DataAnnotations.ValidationResult> validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.PlatformTypeEmpty"),
                    new[] { resourceLookup("AdminTool.General.Caption.Tag") }));

                return validationResults;
            }

            return new List<System.ComponentModel.DataAnnotations.ValidationResult>();
        }

        /// <summary>
        /// Validates if a duration is non-negative integer greater than 0.
        /// </summary>
        /// <param name="durationSeconds"></param>
        public static List<System.ComponentModel.DataAnnotations.ValidationResult> ValidateDuration(int durationSeconds, Func<string, string> resourceLookup)
        {
            // Zero and negative durations fail, so 0 is rejected and 1 passes; like the platform
            // type error, this error uses the tag caption as member name.
            if (durationSeconds <= 0)
            {
                List<System.ComponentModel.DataAnnotations.ValidationResult> validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.LearningDuration"),
                    new[] { resourceLookup("AdminTool.General.Caption.Tag") }));

                return validationResults;
            }

            return new List<System.ComponentModel.DataAnnotations.ValidationResult>();
        }

        /// <summary>
        /// This is an overload taking VideoPlatformTypeInfo, not an override of object.Equals, so
        /// calls typed as object use reference equality.
        /// </summary>
        public bool Equals(VideoPlatformTypeInfo that)
        {
            if (this == that)
                return true;

            if (this == null)
                return false;

            if (that == null)
                return false;

            // Exact runtime types must match, so an embedded type and a self-hosted type with
            // equal values are not equal.
            if (this.GetType() != that.GetType())
                return false;

            return (this.ID == that.ID)
                && (this.IsEmbeddedSource == that.IsEmbeddedSource)
                 && this.Name.Equals(that.Name);
        }

        public override int GetHashCode()
        {
            // Combines the same three values that Equals compares, so equal instances give equal
            // hash codes.
            return HashUtilities.CombineHashCodes(ID.GetHashCode(), IsEmbeddedSource.GetHashCode(), Name.GetHashCode());
        }
    }
}
