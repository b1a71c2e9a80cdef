using System;
using System.Data.SqlClient;
using System.IO;
using SMART.Common.DTO;
using SMART.Common.WCF_Exception;
using Wellato.Common;

namespace SMART.Common.Model
{
    /// <summary>
    /// Maps the current row of a reader to one object, for ExecuteQueryObject.
    /// </summary>
    public interface IRowMapper<T>
    {
        T MapRow(SqlDataReader reader);
    }

    /// <summary>
    /// Base of the data models. Connections go to the server that db.connection.string names in
    /// system.ini under the application folder, and to the database in dbName (database.main
    /// unless a model names another). A statement that fails surfaces as DatabaseException.
    /// </summary>
    public abstract class BaseModel
    {
        protected static readonly string SMART_WEB_DB = WellatoPropertyReader.GetInstance().GetValue("database.main");

        // UserContext wants its path to end in a separator, which BaseDirectory may lack.
        private static readonly string connectionString = new UserContext(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).DBConnectionString1;

        protected string dbName;

        protected SqlConnection OpenConnection()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            builder.InitialCatalog = dbName;
            SqlConnection connection = new SqlConnection(builder.ConnectionString);
            try
            {
                connection.Open();
            }
            catch (SqlException ex)
            {
                connection.Dispose();
                throw new DatabaseException("Cannot connect to database " + dbName, ex);
            }
            return connection;
        }

        protected SqlDataReader ExecuteQuery(string query, SqlConnection connection)
        {
            try
            {
                return new SqlCommand(query, connection).ExecuteReader();
            }
            catch (SqlException ex)
            {
                throw new DatabaseException("Query failed: " + query, ex);
            }
        }

        protected int ExecuteUpdate(string query)
        {
            using (SqlConnection connection = this.OpenConnection())
            {
                try
                {
                    return new SqlCommand(query, connection).ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    throw new DatabaseException("Update failed: " + query, ex);
                }
            }
        }

        /// <summary>
        /// The first row mapped, or default(T) when the query gives no row.
        /// </summary>
        protected T ExecuteQueryObject<T>(string query, IRowMapper<T> mapper)
        {
            using (SqlConnection connection = this.OpenConnection())
            {
                using (SqlDataReader reader = this.ExecuteQuery(query, connection))
                {
                    return reader.Read() ? mapper.MapRow(reader) : default(T);
                }
            }
        }
    }
}
