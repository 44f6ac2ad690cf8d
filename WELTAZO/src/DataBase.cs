/*
 * Wraps one SqlConnection and an optional SqlTransaction, and runs SQL text or stored procedures
 * through SqlDataAdapter, SqlDataReader, ExecuteNonQuery and ExecuteScalar. Callers open the
 * connection with OpenConnection, may begin a transaction, and then call the execute methods.
 * Every command built on the shared connection is enlisted in the current transaction while one is
 * set. Execute overloads without a parameter array add every entry of the shared Parameters
 * dictionary, and overloads with one add only the parameters passed. InsertRecord and UpdateRecord
 * build INSERT and UPDATE statements from a column-to-parameter dictionary, and Dispose closes the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WELTAZO
{
    public class DataBase : IDisposable
    {
        private string connectionString = string.Empty;
        /// <summary>
        /// Created by OpenConnection, and replaced by a new instance whenever it is found in any
        /// state other than Open.
        /// </summary>
        private SqlConnection connection;
        /// <summary>
        /// Set only by the four-argument constructor.
        /// </summary>
        private SqlConnectionStringBuilder connectionStringBuilder;
        private bool disposed = false;

        /// <summary>
        /// Set by BeginTransaction. While it is non-null, it is attached to every command built on
        /// the shared connection.
        /// </summary>
        private SqlTransaction Transaction;
        /// <summary>
        /// Holds the SqlException from the last failed OpenConnection; the other methods let their
        /// exceptions propagate, and UpdateRecord rethrows this one.
        /// </summary>
        public SqlException LastException;
        /// <summary>
        /// Timeout in seconds, static and shared by all instances. Only ExecuteDataset(string) and
        /// ExecuteNoneQuery(string) apply it; the other commands keep SqlCommand's default.
        /// </summary>
        private static int TimeOut = 180;

        /// <summary>
        /// Keyed by parameter name, and kept across calls until the caller removes entries.
        /// </summary>
        private Dictionary<string, DataBaseParameter> _Parameters = new Dictionary<string, DataBaseParameter>();
        private string _QueryString = string.Empty;
    
        public DataBase()
        {
        }

        public DataBase(string connectionStr)
        {
            this.connectionString = connectionStr;
        }

        /// <summary>
        /// Builds the connection string from its parts using SQL Server authentication, with a user
        /// ID and password rather than integrated security.
        /// </summary>
        public DataBase(string dataSource, string databaseName, string userName, string password)
        {
            this.connectionStringBuilder = new SqlConnectionStringBuilder();
            this.connectionStringBuilder.DataSource = dataSource;
            this.connectionStringBuilder.InitialCatalog = databaseName;
            this.connectionStringBuilder.UserID = userName;
            this.connectionStringBuilder.Password = password;
            this.connectionString = connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Closes the connection, then suppresses the finalizer, since the managed cleanup has
        /// already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Free the instance variables of this object.
        private void Dispose(bool disposing)
        {
            // The finalizer passes false, so CloseConnection is skipped there; by then the
            // SqlConnection may already have been finalized.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.CloseConnection();
                }
            }
            disposed = true;
        }

        ~DataBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns true when the connection is open and false when Open throws a SqlException,
        /// which is kept in LastException; other exceptions propagate. CloseConnection disposes the
        /// connection but keeps the reference, and a disposed SqlConnection reports Closed. The
        /// first check therefore discards it, and a new one is built from connectionString. An
        /// already open connection is reused as is.
        /// </summary>
        public bool OpenConnection()
        {
            if (connection != null && connection.State != ConnectionState.Open)
            {
                this.connection = null;
            }
            if (connection == null)
            {
                connection = new SqlConnection(this.connectionString);
            }

            if (connection.State != ConnectionState.Open)
            {
                try
                {
                    connection.Open();
                    return true;
                }
                catch (SqlException e)
                {
                    LastException = e;
                    return false;
                }
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// A no-op if OpenConnection never ran. Close is called only when the state is not Closed,
        /// and the reference is kept, so the next OpenConnection replaces it.
        /// </summary>
        public void CloseConnection()
        {
            if (connection == null)
            {
                return;
            }

            if (connection.State != ConnectionState.Closed)
            {
                connection.Close();
            }
            connection.Dispose();
        }

        /// <summary>
        /// OpenConnection must have succeeded first: the connection has to exist and be open to
        /// start a transaction.
        /// </summary>
        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            this.Transaction = connection.BeginTransaction(isolationLevel);
        }

        public void CommitTransaction()
        {
            if (this.Transaction != null)
            {
                this.Transaction.Commit();

            }
        }

        /// <summary>
        /// Rolls back and releases the transaction. Like CommitTransaction, it does nothing when no
        /// transaction was started.
        /// </summary>
        public void RollBackTransaction()
        {
            if (this.Transaction != null)
            {
                this.Transaction.Rollback();
                this.Transaction.Dispose();
            }
        }

        /// <summary>
        /// Fills one DataTable per result set the command returns. It adds every entry of the
        /// shared Parameters dictionary and applies the 180-second timeout. Because the adapter
        /// opens a closed connection for the duration of Fill and closes it again, this overload
        /// also works before OpenConnection when no transaction is set.
        /// </summary>
        public DataSet ExecuteDataset(string commandText)
        {
            DataSet ds = new DataSet();
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandTimeout = TimeOut;
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            if (this.Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this.Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }

            SqlDataAdapter adapter = new SqlDataAdapter(command);
            adapter.Fill(ds);
            adapter.Dispose();
            command.Dispose();

            return ds;
        }

        /// <summary>
        /// Runs on a separate connection built from connectionString, so it ignores the shared
        /// connection and any transaction on it. It uses a 500-second timeout and still adds the
        /// shared Parameters dictionary. The finally block closes that connection even when Fill
        /// throws.
        /// </summary>
        public DataSet ExecuteDataset1(string commandText)
        {
           DataSet ds = new DataSet();
            SqlConnection connection1 = new SqlConnection(this.connectionString);
            connection1.Open();
            SqlCommand command = new SqlCommand(commandText, connection1);
            command.CommandTimeout = 500;

            if (this.Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this.Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }

            SqlDataAdapter adapter = new SqlDataAdapter(command);
            try
            {
                adapter.Fill(ds);
            }
            finally
            {
                adapter.Dispose();
                command.Dispose();
                connection1.Close();
                connection1.Dispose();
            }
            return ds;
        }


        /// <summary>
        /// commandType decides how commandText is read; for example, StoredProcedure treats it as a
        /// procedure name. No timeout is set here.
        /// </summary>
        public DataSet ExecuteDataset(string commandText, CommandType commandType)
        {

            DataSet ds = new DataSet();
            SqlCommand command = new SqlCommand(commandText, this.connection);
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            if (this.Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this.Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }

            command.CommandType = commandType;

            SqlDataAdapter adapter = new SqlDataAdapter(command);
            adapter.Fill(ds);
            adapter.Dispose();
            command.Dispose();

            return ds;
        }

        /// <summary>
        /// Adds only the passed parameters and ignores the shared dictionary. Only name and value
        /// are copied, so Direction is not carried over and each parameter is sent as input.
        /// </summary>
        public DataSet ExecuteDataset(string commandText, params DataBaseParameter[] parameters)
        {
            DataSet ds = new DataSet();
            SqlCommand command = new SqlCommand(commandText, this.connection);
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            SqlDataAdapter adapter = new SqlDataAdapter(command);
            adapter.Fill(ds);
            adapter.Dispose();
            command.Dispose();

            return ds;
        }

        /// <summary>
        /// Combines the command type with the passed parameters; as in the other array overloads,
        /// the shared dictionary and each parameter's Direction are not used.
        /// </summary>
        public DataSet ExecuteDataset(string commandText, CommandType commandType, params DataBaseParameter[] parameters)
        {
            DataSet ds = new DataSet();
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = commandType;
            
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            SqlDataAdapter adapter = new SqlDataAdapter(command);
            adapter.Fill(ds);
            adapter.Dispose();
            command.Dispose();

            return ds;
        }

        /// <summary>
        /// Returns the first result set only. A command that returns no result set leaves the
        /// DataSet without tables, and Tables[0] then throws.
        /// </summary>
        public DataTable ExecuteDataTable(string commandText)
        {
            return this.ExecuteDataset(commandText).Tables[0];
        }

        /// <summary>
        /// Runs commandText as a stored procedure name and returns its first result set, using only
        /// the passed parameters.
        /// </summary>
        public DataTable ExecuteSPDataTable(string commandText, params DataBaseParameter[] parameters)
        {
            DataSet ds = new DataSet();
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = CommandType.StoredProcedure;

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            SqlDataAdapter adapter = new SqlDataAdapter(command);
            adapter.Fill(ds);
            adapter.Dispose();
            command.Dispose();
            return ds.Tables[0];
        }

        public DataTable ExecuteDataTable(string commandText, CommandType commandType)
        {
            return this.ExecuteDataset(commandText, commandType).Tables[0];
        }

        public DataTable ExecuteDataTable(string commandText, params DataBaseParameter[] parameters)
        {
            return this.ExecuteDataset(commandText, parameters).Tables[0];
        }


        public DataTable ExecuteDataTable(string commandText, CommandType commandType, params DataBaseParameter[] parameters)
        {
            return this.ExecuteDataset(commandText, commandType, parameters).Tables[0];
        }

        /// <summary>
        /// The connection must already be open. The caller owns the returned reader and must close
        /// it, because while it is open the shared connection cannot run another command unless
        /// multiple active result sets are enabled. Shared dictionary parameters are added.
        /// </summary>
        public SqlDataReader ExecuteReader(string commandText)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);

            if (this._Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this._Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            SqlDataReader dr = command.ExecuteReader();

            command.Dispose();

            return dr;
        }

        public SqlDataReader ExecuteReader(string commandText, CommandType commandType)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = commandType;

            if (this._Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this._Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            SqlDataReader dr = command.ExecuteReader();

            command.Dispose();

            return dr;
        }

        /// <summary>
        /// Same as the other reader overloads, but it binds only the passed parameters, by name and
        /// value.
        /// </summary>
        public SqlDataReader ExecuteReader(string commandText, params DataBaseParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            SqlDataReader dr = command.ExecuteReader();

            command.Dispose();

            return dr;
        }

        public SqlDataReader ExecuteReader(string commandText, CommandType commandType, params DataBaseParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = commandType;
            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            SqlDataReader dr = command.ExecuteReader();

            command.Dispose();
            return dr;
        }

        /// <summary>
        /// Returns the number of rows affected, or -1 for statements such as DDL that affect no
        /// rows. It applies the 180-second timeout and adds every shared dictionary parameter, so
        /// output-direction entries are bound as such.
        /// </summary>
        public int ExecuteNoneQuery(string commandText)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandTimeout = TimeOut;
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            if (this._Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this._Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }

            int result = command.ExecuteNonQuery();

            command.Dispose();
            return result;
        }

        public int ExecuteNoneQuery(string commandText, CommandType commandType)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = commandType;
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            if (this._Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this._Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }


            int result = command.ExecuteNonQuery();

            command.Dispose();

            return result;
        }

        /// <summary>
        /// Binds only the passed parameters, as input values, and uses SqlCommand's default
        /// timeout.
        /// </summary>
        public int ExecuteNoneQuery(string commandText, params DataBaseParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }


            int result = command.ExecuteNonQuery();

            command.Dispose();

            return result;
        }

        public int ExecuteNoneQuery(string commandText, CommandType commandType, params DataBaseParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = commandType;
            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }


            int result = command.ExecuteNonQuery();

            command.Dispose();

            return result;
        }

        /// <summary>
        /// Returns the first column of the first row, null when the command returns no rows, and
        /// DBNull.Value when that value is SQL NULL.
        /// </summary>
        public object ExecuteScalar(string commandText)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            if (this._Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this._Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }


            object result = command.ExecuteScalar();

            command.Dispose();

            return result;
        }

        public object ExecuteScalar(string commandText, CommandType commandType)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = commandType;
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            if (this._Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this._Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }


            object result = command.ExecuteScalar();

            command.Dispose();

            return result;
        }

        public object ExecuteScalar(string commandText, params DataBaseParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }
            object result = command.ExecuteScalar();

            command.Dispose();

            return result;
        }

        public object ExecuteScalar(string commandText, CommandType commandType, params DataBaseParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, this.connection);
            command.CommandType = commandType;
            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }


            object result = command.ExecuteScalar();

            command.Dispose();

            return result;
        }

        public object ExecuteAndGetIdentity(string commandText)
        {
            commandText += " SELECT SCOPE_IDENTITY() ";
            SqlCommand command = new SqlCommand(commandText, this.connection);
            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            if (this._Parameters.Count > 0)
            {
                foreach (DataBaseParameter p in this._Parameters.Values)
                {
                    command.Parameters.Add(p.ToSqlParameter());
                }
            }

            object result = command.ExecuteScalar();

            command.Dispose();

            return result;
        }

        /// <summary>
        /// Same as the overload above, but it binds only the passed parameters instead of the
        /// shared dictionary.
        /// </summary>
        public object ExecuteAndGetIdentity(string commandText, params DataBaseParameter[] parameters)
        {
            commandText += " SELECT SCOPE_IDENTITY() ";
            SqlCommand command = new SqlCommand(commandText, this.connection);

            foreach (DataBaseParameter p in parameters)
            {
                command.Parameters.Add(new SqlParameter(p.ParameterName, p.Value));
            }

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            object result = command.ExecuteScalar();

            command.Dispose();

            return result;
        }

        public object InsertRecord(string TableName, Dictionary<string, DataBaseParameter> parameters)
        {
            object result = null;
            SqlCommand command = new SqlCommand();
            string sql = "";
            string paramNames = "";

            sql = "Insert Into " + TableName + "(";

            foreach (string key in parameters.Keys)
            {
                sql += key + ",";
                command.Parameters.Add(new SqlParameter(parameters[key].ParameterName, parameters[key].Value));
                paramNames += parameters[key].ParameterName + ",";
            }

            // Both Substring calls drop the trailing comma added by the loop, and the first also
            // closes the column list.
            sql = sql.Substring(0, sql.Length - 1) + ")";
            paramNames = paramNames.Substring(0, paramNames.Length - 1);
            sql += " Values(" + paramNames + ")";
            command.CommandText = sql + " SELECT SCOPE_IDENTITY() ";
            command.Connection = this.connection;

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            // The identity is returned as a string, for example "42"; a table without an identity
            // column yields DBNull, whose text is "".
            result = command.ExecuteScalar().ToString();
            command.Dispose();

            return result;
        }

        public bool UpdateRecord(string TableName, Dictionary<string, DataBaseParameter> parameters, string primaryKeyField, int primaryKeyValue)
        {

            int result;
            SqlCommand command = new SqlCommand();
            string sql = "";

            sql = "Update " + TableName + " Set ";

            foreach (string key in parameters.Keys)
            {
                sql = sql + key + " = " + parameters[key].ParameterName + ",";
                command.Parameters.Add(new SqlParameter(parameters[key].ParameterName, parameters[key].Value));
            }

            sql = sql.Substring(0, sql.Length - 1);
            // The key is an int, so it is written into the SQL as its decimal digits rather than
            // bound as a parameter.
            sql = sql + " Where " + primaryKeyField + " = " + primaryKeyValue.ToString();
            if (!this.OpenConnection())
            {
                throw this.LastException;
            }
            command.CommandText = sql;
            command.Connection = this.connection;

            if (this.Transaction != null)
            {
                command.Transaction = this.Transaction;
            }

            result = command.ExecuteNonQuery();
            command.Dispose();

            if (result > 0)
            {
                return true;
            }
            else
            {
                return false; 
            }
        }


        /// <summary>
        /// The shared dictionary read by every execute overload without a parameter array. Entries
        /// stay until the caller removes them, so leftovers from one query are also sent with the
        /// next.
        /// </summary>
        public Dictionary<string, DataBaseParameter> Parameters
        {
            get { return this._Parameters; }
        }

        public string QueryString
        {
            get { return _QueryString; }
            set { _QueryString = value; }
        }
    }
}
