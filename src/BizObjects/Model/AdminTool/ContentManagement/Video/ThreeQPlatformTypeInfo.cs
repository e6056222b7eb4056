/*
 * Handles videos on the 3Q platform: checking their custom-properties JSON and turning it into the
 * subset sent to clients. When the stored JSON carries a project id and key,
 * ThreeQPlatformTypeInfo has ThreeQTokenGenerator build a timestamped MD5 key from them. The
 * client then receives the playout id, timestamp and hash, but never the project key.
 * ThreeQVideoValidator parses the same JSON for the admin model and reports an error when the JSON
 * cannot be read or the playout id is empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using log4net;
using Newtonsoft.Json;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement.Video
{
    [Serializable]
    public class ThreeQPlatformTypeInfo : VideoPlatformTypeInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ThreeQPlatformTypeInfo));

        public ThreeQPlatformTypeInfo(VideoPlatformType id, bool isEmbeddedSource, string name)
            : base(id, isEmbeddedSource, name)
        {
        }

        public override string GetClientSafeCustomPropertiesJson(string customPropertiesJson)
        {
            // No stored properties means nothing to send, so the method returns null rather than
            // an empty JSON object.
            if (string.IsNullOrEmpty(customPropertiesJson))
            {
                return null;
            }

            ThreeQVideoProperties serverProperties = null;
            try
            {
                serverProperties = JsonConvert.DeserializeObject<ThreeQVideoProperties>(customPropertiesJson);
            }
            catch (JsonReaderException ex)
            {
                // Malformed JSON is logged and rethrown to the caller; other exception types
                // propagate without logging.
                Log.Error(ex);
                throw;
            }

            // only return the unixstamp and hashed key for dynamic videos
            bool isDynamic = serverProperties.ProjectId.GetValueOrDefault() != 0 && !string.IsNullOrEmpty(serverProperties.ProjectKey);
            // A video counts as dynamic only when ProjectId is non-null and non-zero and
            // ProjectKey is non-empty. GenerateToken demands the same conditions, so its argument
            // checks pass here.
            if (isDynamic)
            {
                ThreeQTokenGenerator tokenGenerator = new ThreeQTokenGenerator();

                ThreeQPlayerTokenRequest tokenRequest = new ThreeQPlayerTokenRequest();
                tokenRequest.ProjectId = serverProperties.ProjectId.GetValueOrDefault();
                tokenRequest.ProjectKey = serverProperties.ProjectKey;

                // The token is built fresh on each call, so calls at different times can return
                // different timestamps and keys.
                ThreeQPlayerToken token = tokenGenerator.GenerateToken(tokenRequest);

                // only return data needed by client
                var clientSafeProperties = new {
                    PlayoutId = serverProperties.PlayoutId,
                    token.UnixTimestamp,
                    token.Key
                };

                // ProjectId and ProjectKey are left out of the output; only the playout id and the
                // token values go to the client.
                return JsonConvert.SerializeObject(clientSafeProperties);
            }
            else
            {
                // only return data needed by client
                var clientSafeProperties = new
                {
                    PlayoutId = serverProperties.PlayoutId
                };

                return JsonConvert.SerializeObject(clientSafeProperties);
            }
        }

        public override List<System.ComponentModel.DataAnnotations.ValidationResult> ValidateModel(Veldabex.Web.Model.AdminTool.ContentManagement.VideoModel model, Func<string, string> resourceLookup)
        {
            var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            // Runs the base platform and duration checks first, then the 3Q custom-properties
            // checks.
            validationResults.AddRange(base.ValidateModel(model, resourceLookup));
            validationResults.AddRange(ThreeQVideoValidator.ValidateCustomProperties(model.CustomPropertiesJson, resourceLookup));

            return validationResults;
        }
    }

    public class ThreeQTokenGenerator
    {
        public ThreeQPlayerToken GenerateToken(ThreeQPlayerTokenRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Rejects a missing key or a zero project id; negative ids pass this check.
            if (string.IsNullOrEmpty(request.ProjectKey) || request.ProjectId == 0)
            {
                throw new ArgumentException("Token request does not have a valid ProjectId and/or ProjectKey", "request");
            }

            var token = new ThreeQPlayerToken();
            // The timestamp is taken once and used both in the hash input and in the returned
            // token, so the two agree.
            token.UnixTimestamp = DateTime.UtcNow.ToUnixTime();

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // The input is the project id, key and timestamp joined with no separator; for
                // example, id 12, key abc and timestamp 1000 hash the text 12abc1000.
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}{1}{2}", request.ProjectId, request.ProjectKey, token.UnixTimestamp));
                byte[] hash = md5.ComputeHash(inputBytes);

                // convert bytesarray to hex string to match expectations of 3Q
                token.Key = BitConverter.ToString(hash).Replace("-", "").ToLower();
            }

            return token;
        }
    }

    public class ThreeQVideoValidator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ThreeQVideoValidator));

        public static List<System.ComponentModel.DataAnnotations.ValidationResult> ValidatePlayoutId(string playoutId, Func<string, string> resourceLookup)
        {
            // Any playout id whose GetGuid value is Guid.Empty is rejected, with the 3Q playout id
            // caption as member name.
            if (playoutId.GetGuid() == Guid.Empty)
            {
                List<System.ComponentModel.DataAnnotations.ValidationResult> validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.PlayoutId"),
                    new[]{resourceLookup("AdminTool.Inhalt.VideoPlatform.3Q.PlayoutId")}));

                return validationResults;
            }

            return new List<System.ComponentModel.DataAnnotations.ValidationResult>();
        }

        /// <summary>
        /// Validates the 3Q Project ID of a video.
        /// </summary>
        /// <param name="projectId">string representation of projectId</param>
        public static List<System.ComponentModel.DataAnnotations.ValidationResult> ValidateProjectId(string projectId, Func<string, string> resourceLookup)
        {
            // Values whose GetInt(0) result is zero or negative are rejected.
            if (projectId.GetInt(0) <= 0)
            {
                List<System.ComponentModel.DataAnnotations.ValidationResult> validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.Error.ProjectId"),
                    new[] { resourceLookup("AdminTool.Inhalt.VideoPlatform.3Q.ProjectId") }));

                return validationResults;
            }

            return new List<System.ComponentModel.DataAnnotations.ValidationResult>();
        }

        public static List<System.ComponentModel.DataAnnotations.ValidationResult> ValidateCustomProperties(string customPropertiesJson, Func<string, string> resourceLookup)
        {
            ThreeQVideoProperties serverProperties = null;
            var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            try
            {
                // A null input is parsed as an empty string, which Json.NET turns into null, so it
                // falls into the error below.
                serverProperties = JsonConvert.DeserializeObject<ThreeQVideoProperties>(customPropertiesJson ?? string.Empty);
            }
            catch (JsonReaderException ex)
            {
                // Only JsonReaderException is caught here, and it is logged without rethrowing;
                // serverProperties stays null and produces the error below.
                Log.Error(ex);
            }

            if (serverProperties == null)
            {
                // One result names all three properties, because a failed parse does not tell
                // which one was wrong.
                validationResults.Add(new System.ComponentModel.DataAnnotations.ValidationResult(resourceLookup("AdminTool.Inhalt.VideoPlatform.3Q.Error.CustomProperties"),
                    new[] { resourceLookup("AdminTool.Inhalt.VideoPlatform.3Q.PlayoutId"), resourceLookup("AdminTool.Inhalt.VideoPlatform.3Q.ProjectId"),
                    resourceLookup("AdminTool.Inhalt.VideoPlatform.3Q.ProjectKey") }));

                return validationResults;
            }

            // After a successful parse, only the playout id is checked further here.
            validationResults.AddRange(ValidatePlayoutId(serverProperties.PlayoutId.ToString(), resourceLookup));

            return validationResults;
        }
    }
}
