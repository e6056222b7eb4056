/*
 * Reads and writes a mandator's messages through stored procedures, using Dapper on connections
 * from Database. Most reads and both writes share QueryMessage, which returns the first row as a
 * Message, turns "no row" into a failed Result carrying the caller's error text, and turns a
 * SqlException into a logged failure. New and Update first map the view model to a Message DTO
 * with MessageMapper. Save then sends the DTO's plain fields together with table-valued parameters
 * built from the model's localized texts and target groups. Connections are opened outside each
 * try, so exceptions thrown while opening one reach the caller instead of becoming a failed
 * Result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Messages (news, announcements) of a mandator: the message, its localized title, headline and body, and the target groups it is meant for.
    /// </summary>
    [ComVisible(true)]
    public class BOMessages
    {
        /// <summary>
        /// Shared by all methods of the class to log the SqlExceptions they turn into failed
        /// results.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(BOMessages));

        /// <summary>
        /// Column messageType_id.
        /// </summary>
        public enum MessageTypeId
        {
            none = 0,
            News = 1
        }

        /// <summary>
        /// For whom the message is meant; <see cref="BODependencies.DependencyTypeId.none"/> when there is no such message.
        /// </summary>
        public static BODependencies.DependencyTypeId GetMessageType(Guid messageId)
        {
            // Passes null as the error text because any failure is mapped to none below, so the
            // text is never read.
            var result = QueryMessage("sp_GetMessageNonLocalized", new { messageId }, null);
            // Failure covers both a missing message and a SqlException, so a database error also
            // reads as none.
            return result.Failure ? BODependencies.DependencyTypeId.none : (BODependencies.DependencyTypeId)result.Value.DependencyTypeId;
        }

        /// <summary>
        /// The message's own data (without its localized texts).
        /// </summary>
        public Result<Message> GetMessageNonLocalized(Guid messageId)
        {
            // Unlike GetMessageType, the failure names the id, so callers can pass it on.
            return QueryMessage("sp_GetMessageNonLocalized", new { messageId }, $"No message with id '{messageId}'");
        }

        /// <summary>
        /// The texts of a resource in all its languages.
        /// </summary>
        public Result<List<Resource>> GetResources(Guid? resourceId)
        {
            // A message without a resource id gets an empty success, and no query is run.
            if (!resourceId.HasValue)
            {
                return Result.Ok(new List<Resource>());
            }

            const string procedureName = "sp_GetResources";
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    // Dapper maps each returned row's columns to Resource properties by name;
                    // every language is one row.
                    var resources = conn.Query<Resource>(procedureName, new { resourceId = resourceId.Value },
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
                    return Result.Ok(resources);
                }
                catch (SqlException ex)
                {
                    var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
                    Log.Error(errMsg, ex);
                    return Result.Fail<List<Resource>>(errMsg);
                }
            }
        }

        /// <summary>
        /// The ids of the target groups the message is meant for.
        /// </summary>
        public Result<List<int>> GetAssignedTargetGroups(Guid messageId)
        {
            const string procedureName = "sp_GetMessageTargetGroups";
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    // Query<int> reads the first column of each row, so the procedure must return
                    // the target group ids first.
                    var targetGroups = conn.Query<int>(procedureName, new { messageId },
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
                    return Result.Ok(targetGroups);
                }
                catch (SqlException ex)
                {
                    var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
                    Log.Error(errMsg, ex);
                    return Result.Fail<List<int>>(errMsg);
                }
            }
        }

        /// <summary>
        /// Creates the message of the model (with its localized texts and target groups); returns its id.
        /// </summary>
        public Result<Guid> New(MessageModel model, int userId)
        {
            var dtoResult = MessageMapper.MapViewToDto(model);
            // A mapping error is passed on unchanged, and nothing is written.
            if (dtoResult.Failure)
            {
                return Result.Fail<Guid>(dtoResult.Error);
            }

            var dto = dtoResult.Value;
            // An empty id gets a new Guid, so sp_CreateMessage always receives a concrete id; a
            // model that already has an id keeps it.
            if (dto.Id == Guid.Empty)
            {
                dto.Id = Guid.NewGuid();
            }

            var saved = Save("sp_CreateMessage", dto, model, userId);
            // New passes on only the stored id, while Update returns the whole stored message.
            return saved.Failure ? Result.Fail<Guid>(saved.Error) : Result.Ok(saved.Value.Id);
        }

        /// <summary>
        /// Saves the changes of the message of the model (with its localized texts and target groups); returns the stored message.
        /// </summary>
        public Result<Message> Update(MessageModel model, int userId)
        {
            var dtoResult = MessageMapper.MapViewToDto(model);
            if (dtoResult.Failure)
            {
                return Result.Fail<Message>(dtoResult.Error);
            }

            // Update keeps the id as mapped, with no replacement for an empty one.
            return Save("sp_UpdateMessage", dtoResult.Value, model, userId);
        }

        private Result<Message> Save(string procedureName, Message dto, MessageModel model, int userId)
        {
            var parameters = new DynamicParameters();
            // The plain fields come from the mapped DTO, but the texts and target groups are read
            // straight from the view model.
            parameters.Add("messageId", dto.Id);
            parameters.Add("messageTypeId", dto.MessageTypeId);
            parameters.Add("dependencyTypeId", dto.DependencyTypeId);
            parameters.Add("fotoFileId", dto.FotoFileId);
            parameters.Add("validFrom", dto.ValidFrom);
            parameters.Add("validTo", dto.ValidTo);
            // Each call drops empty texts, so a language with an empty title sends no title row
            // for that language.
            parameters.Add("titles", LocalizedTexts(model.LocalizedTitles));
            parameters.Add("headlines", LocalizedTexts(model.LocalizedHeadlines));
            parameters.Add("bodies", LocalizedTexts(model.LocalizedBodies));
            parameters.Add("targetGroupIds", DbUtil.DapperParam(model.AssignedTargetGroups));
            parameters.Add("userId", userId);

            // Both procedures must return the saved message row; if none comes back, the failure
            // names the procedure and the id.
            return QueryMessage(procedureName, parameters, $"'{procedureName}' returned no message for id '{dto.Id}'");
        }

        /// <summary>
        /// The message the stored procedure <paramref name="procedureName"/> returns; fails with <paramref name="noMessageError"/>
        /// if it returns none.
        /// </summary>
        private static Result<Message> QueryMessage(string procedureName, object parameters, string noMessageError)
        {
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    // QueryFirstOrDefault maps only the first row of the first result set and
                    // returns null when there is none; further rows are ignored.
                    var message = conn.QueryFirstOrDefault<Message>(procedureName, parameters,
                        commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);
                    return message == null
                        ? Result.Fail<Message>(noMessageError)
                        : Result.Ok(message);
                }
                catch (SqlException ex)
                {
                    var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
                    Log.Error(errMsg, ex);
                    return Result.Fail<Message>(errMsg);
                }
            }
        }

        /// <summary>
        /// Builds a table-valued parameter of the table type typeLocalizedTexts with the columns
        /// language_id and text. Example: {1: "Hello", 2: "", 3: null} yields a single row (1,
        /// "Hello"), because empty and null texts are filtered out first.
        /// </summary>
        private static SqlMapper.ICustomQueryParameter LocalizedTexts(Dictionary<int, string> texts)
        {
            return texts
                .Where(text => !string.IsNullOrEmpty(text.Value))
                .ConvertPairsToDataTable("language_id", "text")
                .AsTableValuedParameter("typeLocalizedTexts");
        }
    }
}
