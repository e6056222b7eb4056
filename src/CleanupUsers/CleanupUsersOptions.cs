/*
 * Carries settings as plain auto-properties with no validation, so each value starts at its type
 * default. It holds a list file name and the Encoding used to read it, importer and mandator ids,
 * a target group name and id, a position number, several flags, and a nullable MaxDeleteUsers.
 */
using Microsoft.Graph;
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Policy;


namespace CleanupUsers
{
    public class CleanupUsersOptions 
    {
        public string ListFileName { get; set; }
        public bool OnlyProcessLearners { get; set; }

        public int ImporterId { get; set; }

        public Guid MandatorId { get; set; }

        public int DescUserCnPos { get; set; }


        public string CleanupTargetGroupName { get; set; }

        public int CleanupTargetGroupNameId { get; set; }

        public bool RemoveUsersFromAllTargetGroups { get; set; }
        public bool BlockUnblockUsers { get; set; }

        public int? MaxDeleteUsers { get; set; }

        public System.Text.Encoding InputFileEncoding { get; set; }

    }


}
