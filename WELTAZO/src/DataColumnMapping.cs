/*
 * Attribute placed once on a property to record the name of the column it maps to, and whether
 * that column is the primary key, set through the PrimaryKey named argument.
 */
using System;

namespace WELTAZO
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DataColumnMapping : System.Attribute
    {
        private string dataColumnName;
        private bool primaryKey;

        public DataColumnMapping (string dataColumnName)
	    {
            this.dataColumnName = dataColumnName;
	    }

        public bool PrimaryKey 
        {
            get { return primaryKey; }
            set { primaryKey = value; }
        }

        public string GetDataColumnName()
        { 
            return dataColumnName;
        }
    }
}
