/*
 * Checks video embedding code for platforms that embed a player through an iframe.
 * EmbeddedVideoPlatformType adds these checks to the base platform and duration checks, passing
 * the model's EmbeddingCode to EmbedVideoValidator. The validator runs plain string tests on the
 * trimmed code. It collects one ValidationResult per failed test, each with a looked-up message
 * and the title caption as member name.
 */
using System;
using System.Collections.Generic;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using System.ComponentModel.DataAnnotations;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video
{
    [Serializable]
    public class EmbeddedVideoPlatformType : VideoPlatformTypeInfo
    {
        /// <summary>
        /// Always marks the platform as an embedded source.
        /// </summary>
        public EmbeddedVideoPlatformType(VideoPlatformType id, string name)
            : base(id, true, name)
        {
        }

        public override List<System.ComponentModel.DataAnnotations.ValidationResult> ValidateModel(Web.Model.AdminTool.ContentManagement.VideoModel model, Func<string, string> resourceLookup)
        {
            var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            // Base results come first, then the iframe results, all in one combined list.
            validationResults.AddRange(base.ValidateModel(model, resourceLookup));
            validationResults.AddRange(EmbedVideoValidator.ValidateEmbedVideoFrame(model.EmbeddingCode, resourceLookup));

            return validationResults;
        }
    }

    public class EmbedVideoValidator
    {
        /// <summary>
        /// The opening marker includes its trailing space, so code that starts with &lt;iframe&gt;
        /// and has no attributes fails the start check.
        /// </summary>
        const string IFRAMESTART = "<iframe ";
        const string IFRAMEEND = "</iframe>";

        /// <summary>
        /// Each attribute marker begins with a space, so data-src= alone does not satisfy the src
        /// check, while &lt;iframe src= does because of the space after iframe.
        /// </summary>
        const string SRCATTRIBUTE = " src=";
        const string WIDTHATTRIBUTE = " width=";
        const string HEIGHTATTRIBUTE = " height=";

        /// <summary>
        /// Validates whether an embed video frame code is structured according to the expected format.
        /// </summary>
        /// <param name="embeddingCode"></param>
        public static List<System.ComponentModel.DataAnnotations.ValidationResult> ValidateEmbedVideoFrame(string embeddingCode, Func<string, string> resourceLookup)
        {
            var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

            // Null, empty or whitespace-only code yields just this one result and skips every
            // other check.
            if (string.IsNullOrWhiteSpace(embeddingCode))
            {
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.EmbeddingCodeEmpty"),
                   new[] { resourceLookup("AdminTool.General.Caption.Title") }));
                return validationResults;
            }

            // Trimming lets leading or trailing whitespace pass the start and end checks.
            embeddingCode = embeddingCode.Trim();

            // validate start and end of iframe element
            if (!embeddingCode.StartsWith(IFRAMESTART))
            {
                // The checks are independent and all of them run, so code like <div></div>
                // collects start, end, src, width and height errors together.
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.IFrameStart"),
                    new[] { resourceLookup("AdminTool.General.Caption.Title") }));
            }

            if (!embeddingCode.EndsWith(IFRAMEEND))
            {
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.IFrameEnd"),
                    new[] { resourceLookup("AdminTool.General.Caption.Title") }));
            }

            // validate required attributes
            if (!embeddingCode.Contains(SRCATTRIBUTE))
            {
                // Attribute checks search anywhere in the code, case-sensitively, and look at
                // neither the attribute values nor which tag holds them.
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.IFrameSrc"),
                    new[] { resourceLookup("AdminTool.General.Caption.Title") }));
            }

            if (!embeddingCode.Contains(WIDTHATTRIBUTE))
            {
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.IFrameWidth"),
                    new[] { resourceLookup("AdminTool.General.Caption.Title") }));
            }

            if (!embeddingCode.Contains(HEIGHTATTRIBUTE))
            {
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.IFrameHeight"),
                    new[] { resourceLookup("AdminTool.General.Caption.Title") }));
            }

            return validationResults;
        }
    }
}
