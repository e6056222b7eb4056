/*
 * Records one version mapping entry: an id, a table name, main and sub version numbers, and a
 * creation time.
 */
using System;

namespace Veldabex.Core.DTO
{
    public class VersionMapEntry
    {
        public Guid Id { get; private set; }
        public int MainVersion { get; private set; }
        public string TableName { get; private set; }
        public int SubVersion { get; private set; }
        public DateTime Created { get; private set; }

        /// <summary>
        /// The setters are private, so this constructor is the only place that sets values, and the
        /// entry cannot be changed afterwards.
        /// </summary>
        public VersionMapEntry(Guid id, int mainVersion, string tableName, int subVersion)
        {
            Id = id;
            MainVersion = mainVersion;
            TableName = tableName;
            SubVersion = subVersion;
            // Uses local time, unlike DateTimeOffset.UtcNow in TwoFactorTokenData.
            Created = DateTime.Now;
        }
    }
}
