using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Veldabex.BizObjects.Import
{
    /// <summary>
    /// Base class of the data classes that are imported and exported as XML (e.g. organisation units and their addresses).
    /// An import runs in one transaction: the connection and transaction the objects load and save with
    /// (neither is serialized).
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public abstract class ImportBaseClass
    {
        [NonSerialized]
        private SqlConnection _connection;

        [NonSerialized]
        private SqlTransaction _transaction;

        /// <summary>Connection of the running import; null outside an import.</summary>
        [XmlIgnore]
        public SqlConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        /// <summary>Transaction of the running import; null outside an import.</summary>
        [XmlIgnore]
        public SqlTransaction Transaction
        {
            get { return _transaction; }
            set { _transaction = value; }
        }
    }
}
