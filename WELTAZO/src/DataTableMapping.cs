/*
 * Attribute placed once on a class to record its table name, which is readable only inside this
 * assembly through GetDataTableName.
 */
using System;

namespace WELTAZO
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DataTableMapping : System.Attribute
    {
        private string dataTableName;

        public DataTableMapping(string dataTableName)
        {
            this.dataTableName = dataTableName;
        }

        internal string GetDataTableName()
        {
            return dataTableName;
        }

    }
}
