/*
 * Carries a parameter's name, value and direction for DataBase. ToSqlParameter builds a new
 * SqlParameter on each call, so one instance can feed several commands; the last SqlParameter
 * built is also kept in a private field.
 */
using System.Data;
using System.Data.SqlClient;

namespace WELTAZO
{
    public class DataBaseParameter
    {
        private SqlParameter param;
        public string ParameterName;
        public object Value;
        public ParameterDirection Direction;

        public DataBaseParameter()
        { 
        }

        public DataBaseParameter(string parameterName, object value)
        {
            this.ParameterName = parameterName;
            this.Value = value;
        }

        public DataBaseParameter(string parameterName, object value, ParameterDirection direction)
        {
            this.ParameterName = parameterName;
            this.Value = value;
            this.Direction = direction;
        }

        /// <summary>
        /// Only the shared-dictionary overloads in DataBase use this method; the array overloads
        /// copy just the name and value.
        /// </summary>
        public SqlParameter ToSqlParameter()
        {
            param = new SqlParameter();
            param.ParameterName = ParameterName;
            param.Value = Value;
            param.Direction = Direction;
            return param;
        }
    }
}
