using System;

namespace SMART.Common.WCF_Exception
{
    /// <summary>
    /// A statement or connection that failed in the database layer; the inner exception is the
    /// SqlException.
    /// </summary>
    public class DatabaseException : Exception
    {
        public DatabaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
