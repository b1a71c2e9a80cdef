using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SMART.Common.DTO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FedrampService.Tests
{
    /// <summary>
    /// The tests' own SQL against the database the program uses (system.ini in the output folder);
    /// values are bound as @p0, @p1, ...
    /// </summary>
    internal static class Db
    {
        private static readonly string connectionString = WellatoPropertyReader.GetInstance().GetValue("db.connection.string");

        public static object Scalar(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Empties the accounts, sessions, log and errors, and sets the TIME_SPENT limits (minutes)
        /// and mail flag; SLEEP_TIME and WAKE_UP_TIME stay long so that a started job runs one cycle.
        /// </summary>
        public static void Reset(int temporaryLimit, int permanentLimit, string isMailSend)
        {
            Scalar("delete from USER_MASTER; delete from ROLE_USER_DETAIL; delete from USER_SESSION_LOGIN; delete from GL_FEDRAMP_SERVICE_LOG; delete from ERROR_MASTER; " +
                "delete from ROLE_MASTER where ROLE_NAME not in ('ADMIN', 'SUPERADMIN'); insert into ROLE_MASTER (ROLE_NAME) values ('USER'); delete from TIME_SPENT; " +
                "insert into TIME_SPENT (TEMPORARY_USER_DISABLE_TIME, REGULAR_USER_DISABLE_TIME, LOG_FILE_NAME, WAKE_UP_TIME, SLEEP_TIME, IS_MAIL_SEND) values (@p0, @p1, 'FedrampService.log', 3600, 3600, @p2)",
                temporaryLimit, permanentLimit, isMailSend);
        }

        /// <summary>
        /// An ACTIVE account mailed at loginId@example.com, holding the named roles.
        /// </summary>
        public static void AddUser(string loginId, string accountType, DateTime lastUpdate, params string[] roles)
        {
            Scalar("insert into USER_MASTER (LOGIN_ID, EMAIL_ID, ACCOUNT_TYPE, STATUS, LAST_UPDATE_DATETIME_STAMP) values (@p0, @p1, @p2, 'ACTIVE', @p3)",
                loginId, loginId + "@example.com", accountType, lastUpdate);
            foreach (string role in roles)
            {
                Scalar("insert into ROLE_USER_DETAIL (USER_ID, ROLE_ID) select U.ID, R.ID from USER_MASTER U, ROLE_MASTER R where U.LOGIN_ID = @p0 and R.ROLE_NAME = @p1", loginId, role);
            }
        }

        public static void AddLogin(string loginId, DateTime loginTime)
        {
            Scalar("insert into USER_SESSION_LOGIN (LOGIN_ID, LOGIN_DATETIME_STAMP) values (@p0, @p1)", loginId, loginTime);
        }

        public static string Status(string loginId)
        {
            return (string)Scalar("select STATUS from USER_MASTER where LOGIN_ID = @p0", loginId);
        }
    }

    /// <summary>
    /// The mails that the SMTP server started by ./run test delivered into FEDRAMP_MAIL_DIR, with
    /// their quoted-printable text decoded.
    /// </summary>
    internal static class Mailbox
    {
        private static readonly string folder = Path.Combine(Environment.GetEnvironmentVariable("FEDRAMP_MAIL_DIR"), "new");

        public static void Clear()
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                File.Delete(file);
            }
        }

        public static List<string> Read()
        {
            return Directory.GetFiles(folder).Select(file => Regex.Replace(File.ReadAllText(file), "=\r?\n", "").Replace("=3D", "=")).ToList();
        }
    }
}
