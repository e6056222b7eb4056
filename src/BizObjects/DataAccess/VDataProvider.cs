/*
 * Runs readers on a given SqlConnection. The constructor opens the connection if it is closed,
 * first setting the application's connection string when none is set. Dispose closes the
 * connection only if the constructor opened it, so a connection the caller opened stays open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Executes commands on a connection that it opens for the time of the provider (if it is not open yet).
    /// </summary>
    [ComVisible(true)]
    public class VDataProvider : IDisposable
    {
        private readonly SqlConnection _connection;
        private readonly bool _opened;

        public VDataProvider(SqlConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            _connection = connection;
            if (_connection.State != ConnectionState.Open)
            {
                if (string.IsNullOrEmpty(_connection.ConnectionString))
                    _connection.ConnectionString = Veldabex.DataAccess.Database.SqlConnString;
                _connection.Open();
                _opened = true;
            }
        }

        public VDataReader ExecuteReader(SqlCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // Each command is bound to this connection and given the shared timeout, replacing any
            // it had. The reader must be read before the provider is disposed, because closing the
            // connection ends the reader.
            command.Connection = _connection;
            command.CommandTimeout = Veldabex.DataAccess.Database.CommandTimeout;
            return new VDataReader(command.ExecuteReader());
        }

        public void Dispose()
        {
            if (_opened)
                _connection.Close();
        }
    }
}
