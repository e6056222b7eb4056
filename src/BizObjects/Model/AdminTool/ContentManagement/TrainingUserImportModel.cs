/*
 * Holds the user records for one training import. The constructor creates the list empty, and
 * callers can change its contents but cannot replace it.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    using System.Runtime.InteropServices;

    [Serializable]
    [ComVisible(true)]
    public class TrainingUserImportModel
    {
        public List<UserImport> Users { get; private set; }

        public TrainingUserImportModel()
        {
            Users = new List<UserImport>();
        }
    }

    [Serializable]
    [ComVisible(true)]
    public class UserImport : UserRecord
    {
        public UserImport()
        {
        }
    }
}
