/*
 * Loads one database row into a business object, by primary key, by another column, by raw SQL or
 * from a supplied DataRow, and reads whole tables by field list and filter. TableName, PrimaryKey
 * and ConnectionString start empty and are only read here, so they must be set before any load. A
 * DataBase is shared through CurrentDataBase: BeginTransaction creates and opens one,
 * RegisterObject hands it to child objects, and each Load uses it when present. A Load with no
 * parent and no DataBase opens a private connection and closes it in a finally block, so a failed
 * query does not leave it open.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace WELTAZO
{
    public class BusinessBase
    {
        protected string TableName = string.Empty;
        protected string PrimaryKey = string.Empty;
        protected string ConnectionString = string.Empty;
        protected string UserLanguage = "EN";
        protected string LanguageFile = string.Empty;
        protected string UserId = string.Empty;
        protected DataRow Row;
        protected Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>
        /// Child objects handed to RegisterObject; in this class the list is only added to.
        /// </summary>
        protected List<BusinessBase> ReggedObjects = new List<BusinessBase>();
        protected object PrimaryValue;

        /// <summary>
        /// Set by RegisterObject; when true, Load never opens a connection of its own and relies on
        /// CurrentDataBase.
        /// </summary>
        internal bool HasParent;
        /// <summary>
        /// Null unless BeginTransaction or RegisterObject has set it, or a Load is running on its
        /// own private connection.
        /// </summary>
        internal DataBase CurrentDataBase;

        protected string LastErrorMessage = "";

        public BusinessBase()
        {
        }

        /// <summary>
        /// The DataBase is created and opened on first use and then kept, so later Loads and
        /// children registered afterwards run on the same connection and transaction.
        /// ReadUncommitted lets reads see rows that other transactions have not yet committed.
        /// </summary>
        public void BeginTransaction()
        {
            if (CurrentDataBase == null)
            {
                CurrentDataBase = new DataBase(ConnectionString);
                CurrentDataBase.OpenConnection();
            }
            CurrentDataBase.BeginTransaction(IsolationLevel.ReadUncommitted);
        }

        /// <summary>
        /// Does nothing when no DataBase exists; the connection stays open and remains in
        /// CurrentDataBase after the commit.
        /// </summary>
        public void CommitTransaction()
        {
            if (CurrentDataBase != null)
            {
                CurrentDataBase.CommitTransaction();
            }
        }

        public void RollBackTransaction()
        {
            if (CurrentDataBase != null)
            {
                CurrentDataBase.RollBackTransaction();
            }
        }

        /// <summary>
        /// The parent's CurrentDataBase is copied at the moment of this call, so BeginTransaction
        /// must run first for the child to share its connection and transaction.
        /// </summary>
        public void RegisterObject(BusinessBase childObject)
        {
            childObject.HasParent = true;
            childObject.CurrentDataBase = CurrentDataBase;
            ReggedObjects.Add(childObject);
        }

        public void Load()
        {
            string sql;
            DataBaseParameter param;
            DataSet ds;

            // PrimaryValue must be set before this overload is called; Load(DataRow) is the only
            // method here that assigns it.
            if (PrimaryValue == null)
            {
                throw new Exception("Primary Value is null, cannot load from Table. Internal Library Error, BusinessBase:PrimaryValue");
            }

            // Example: TableName "Customer" and PrimaryKey "Id" give "Select * from Customer Where
            // Id = @id", with PrimaryValue bound as @id.
            sql = "Select * from " + this.TableName + " Where " + this.PrimaryKey + " = @id";
            param = new DataBaseParameter("@id", this.PrimaryValue);

            // A private connection is opened only when this object is neither a registered child
            // nor already holding a DataBase, for example from BeginTransaction.
            bool ownDataBase = this.HasParent == false && CurrentDataBase == null;
            if (ownDataBase)
            {
                CurrentDataBase = new DataBase(ConnectionString);
                CurrentDataBase.OpenConnection();
            }
            

            try
            {
                ds = CurrentDataBase.ExecuteDataset(sql, param);
                // Only the first row is kept. An empty result throws from the Rows[0] lookup, and
                // LastErrorMessage then keeps its previous value, because the reset after the try
                // block is skipped.
                this.Row = ds.Tables[0].Rows[0];
                ds.Dispose();
            }
            finally
            {
                // Only the connection opened by this call is closed and released; a shared one
                // stays open for the parent or the transaction.
                if (ownDataBase)
                {
                    CurrentDataBase.CloseConnection();
                    CurrentDataBase.Dispose();
                    CurrentDataBase = null;
                }
            }

            this.LastErrorMessage = "";
        }

        /// <summary>
        /// Matches on any column instead of the primary key and keeps the first matching row.
        /// PrimaryValue is not updated from the row.
        /// </summary>
        public void Load(string otherFieldName, object otherValue)
        {
            string sql;
            DataBaseParameter param;
            DataSet ds;

            sql = "Select * from " + this.TableName + " Where " + otherFieldName + " = @id";
            param = new DataBaseParameter("@id", otherValue);


            bool ownDataBase = this.HasParent == false && CurrentDataBase == null;
            if (ownDataBase)
            {
                CurrentDataBase = new DataBase(ConnectionString);
                CurrentDataBase.OpenConnection();
            }

            try
            {
                ds = CurrentDataBase.ExecuteDataset(sql, param);
                this.Row = ds.Tables[0].Rows[0];
                ds.Dispose();
            }
            finally
            {
                if (ownDataBase)
                {
                    CurrentDataBase.CloseConnection();
                    CurrentDataBase.Dispose();
                    CurrentDataBase = null;
                }
            }

            this.LastErrorMessage = "";
        }


        /// <summary>
        /// Runs the SQL text as given. The DataBase overload it calls also adds every entry in the
        /// shared Parameters dictionary and applies the 180-second timeout.
        /// </summary>
        public void Load(string sql)
        {
            bool ownDataBase = this.HasParent == false && CurrentDataBase == null;
            if (ownDataBase)
            {
                CurrentDataBase = new DataBase(ConnectionString);
                CurrentDataBase.OpenConnection();
            }

            try
            {
                DataSet ds = CurrentDataBase.ExecuteDataset(sql);
                this.Row = ds.Tables[0].Rows[0];
                ds.Dispose();
            }
            finally
            {
                if (ownDataBase)
                {
                    CurrentDataBase.CloseConnection();
                    CurrentDataBase.Dispose();
                    CurrentDataBase = null;
                }
            }

            this.LastErrorMessage = "";
        }

        /// <summary>
        /// Makes no database access. PrimaryValue is taken from the column named by PrimaryKey, so
        /// the row must contain that column.
        /// </summary>
        public void Load(DataRow dr)
        {
            this.Row = dr;
            this.PrimaryValue = dr[this.PrimaryKey];
            this.LastErrorMessage = "";
        }

        /// <summary>
        /// Always opens a fresh DataBase and ignores CurrentDataBase and any open transaction.
        /// Example: fields {"Id","Name"} with filter "Active = 1" on Customer give "Select Id,Name
        /// from Customer Where Active = 1"; an empty filter leaves out the Where clause.
        /// </summary>
        public DataTable GetTable(List<string> fields, string filter)
        {
            DataSet ds = null;
            DataBase db;
            string sql;

            if (TableName != "")
            {
                db = new DataBase(this.ConnectionString);
                db.OpenConnection();
                sql = "Select ";

                foreach (string field in fields)
                {
                    sql += field + ",";
                }
                
                // Removes the trailing comma left by the loop before the table name is appended.
                sql = sql.Substring(0, sql.Length -1) + " from " + this.TableName;

                if (filter != "")
                {
                    sql += " Where " + filter;
                }

                try
                {
                    ds = db.ExecuteDataset(sql);
                }
                finally
                {
                    // Dispose also closes the connection through CloseConnection.
                    db.Dispose();
                }
            }
            return ds.Tables[0];
        }
    }
}
