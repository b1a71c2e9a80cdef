/*
 * Reads account-expiry settings and user lists from SQL Server tables, disables accounts,
 * maintains service-status and service-log rows, and sends HTML notices about disabled accounts by
 * SMTP. Most reads open their own connection through the base class, run one query and map rows
 * with ValidationUtility; writes go through ExecuteUpdate. The notice path takes a Hashtable keyed
 * "TempUser", "RegUserWithLastUpdateTime" and "RegUserWithCreateTime", each holding a
 * List<UserDTO>. SendInfoMailService mails one summary to the admin list from GetReceiverList, and
 * SendEmailToUsers mails each user through SendInfoMailServicetoUsers. Both bodies are wrapped by
 * AddHeaderandFooter, which reads EMAIL_SETTINGS and points at a logo attached under the content
 * id myImageID.
 */
using log4net;
using SMART.Common.DTO;
using SMART.Common.Model;
using SMART.Common.Util;
using SMART.Common.WCF_Exception;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using FedrampService.DTO;

namespace Model
{
    public class UserModel : BaseModel
    {
        #region Logger

        /// <summary>
        /// One logger for the class, shared by all instances; methods write Start and End entries
        /// at Debug or Info level and failures at Error level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UserModel));

        #endregion
        #region Public Methods

        /// <summary>
        /// Sets the inherited dbName to the SMART_WEB_DB value rather than a caller-supplied name.
        /// </summary>
        public UserModel()
        {
            dbName = SMART_WEB_DB;
        }

        /// <summary>
        /// Lets the caller pick the database name; it is stored as given, with no check for null or
        /// empty.
        /// </summary>
        public UserModel(string db)
        {
            dbName = db;            
        }
        
        /// <summary>
        /// Reads TEMPORARY_USER_DISABLE_TIME from the first TIME_SPENT row; other rows are ignored
        /// and an empty table returns 0. Both notice builders print this number as a limit in
        /// minutes.
        /// </summary>
        public int GetUserDisableTime()
        {
            log.Debug("UserModel GetUserDisableTime() Start");
            int count = 0;
            string query = "Select TEMPORARY_USER_DISABLE_TIME from TIME_SPENT";            

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    if (reader.Read())
                    {
                        // The column is turned to text first, so a NULL becomes an empty string
                        // before ValidationUtility.ToInteger converts it.
                        count = ValidationUtility.ToInteger(reader["TEMPORARY_USER_DISABLE_TIME"].ToString());
                    }
                }
            }
            log.Debug("UserModel GetUserDisableTime() End");
            return count;
        }

        /// <summary>
        /// Returns LOG_FILE_NAME from the first TIME_SPENT row, or an empty string when the table
        /// has no rows.
        /// </summary>
        public string GetLogFileName()
        {
            log.Debug("UserModel GetLogFileName() Start");
            string filename = "";
            string query = "Select LOG_FILE_NAME from TIME_SPENT";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    if (reader.Read())
                    {
                        filename = ValidationUtility.ToString(reader["LOG_FILE_NAME"]);
                    }
                }
            }
            log.Debug("UserModel GetLogFileName() End");
            return filename;
        }

        /// <summary>
        /// Returns the last-update stamp from the first TIME_SPENT row. With no row the result
        /// stays new DateTime(), which is DateTime.MinValue, and GetTimeDiff then returns a span of
        /// more than two thousand years.
        /// </summary>
        public DateTime GetLastUpdateDataTime()
        {
            log.Debug("UserModel GetLastUpdateDataTime() Start");
            string query = "Select FEDRAMP_LAST_UPDATE_DATETIME_STAMP from TIME_SPENT";
            DateTime time = new DateTime();

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    if (reader.Read())
                    {
                        time = ValidationUtility.ToDateTime(reader["FEDRAMP_LAST_UPDATE_DATETIME_STAMP"].ToString());
                    }
                }
            }
            log.Debug("UserModel GetLastUpdateDataTime() End");
            return time;
        }

        /// <summary>
        /// Subtracts the given stamp from the local clock, so a stamp 90 minutes old gives 01:30:00
        /// and a future stamp gives a negative span. Because DateTime.Now is local time, the stamp
        /// must also be local for the span to be right.
        /// </summary>
        public TimeSpan GetTimeDiff(DateTime lastUpdateTimeStamp)
        {
            log.Debug("UserModel GetTimeDiff() Start");
            log.Debug("UserModel GetTimeDiff() End");
            TimeSpan timespan = System.DateTime.Now.Subtract(lastUpdateTimeStamp);
            return timespan;
        }

        /// <summary>
        /// Same single-row read as GetUserDisableTime, but for REGULAR_USER_DISABLE_TIME; the
        /// notices print it as the permanent-account limit in minutes. An empty table gives 0.
        /// </summary>
        public int GetPermanentUserDisableTime()
        {
            log.Debug("UserModel GetPermanentUserDisableTime() Start");
            int count = 0;
            string query = "Select REGULAR_USER_DISABLE_TIME from TIME_SPENT";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    if (reader.Read())
                    {
                        count = ValidationUtility.ToInteger(reader["REGULAR_USER_DISABLE_TIME"].ToString());
                    }
                }
            }
            log.Debug("UserModel GetPermanentUserDisableTime() End");
            return count;
        }

        /// <summary>
        /// Only ACTIVE Temporary or Emergency accounts linked to at least one non-admin role and to
        /// no admin role are returned.
        /// </summary>
        public List<UserDTO> GetTempLoginId()
        {
            log.Debug("UserModel GetTempLoginId() Start");
            List<UserDTO> UserList = new List<UserDTO>();
            // A user with no ROLE_USER_DETAIL row fails the IN test and is left out. Accounts that
            // DisableUser has set to 'Disable' no longer match the STATUS test, so they drop out
            // of later runs.
            string query = "Select LOGIN_ID, EMAIL_ID, LAST_UPDATE_DATETIME_STAMP from USER_MASTER where [ACCOUNT_TYPE] in ('Temporary', 'Emergency') and [STATUS] = 'ACTIVE' AND ID IN (SELECT USER_ID FROM ROLE_USER_DETAIL WHERE role_ID NOT IN (SELECT ID FROM ROLE_MASTER WHERE ROLE_NAME IN ('SUPERADMIN', 'ADMIN'))) AND ID NOT IN (SELECT USER_ID FROM ROLE_USER_DETAIL WHERE role_ID IN (SELECT ID FROM ROLE_MASTER WHERE ROLE_NAME IN ('SUPERADMIN', 'ADMIN')))";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    while (reader.Read())
                    {
                        UserDTO user = new UserDTO();
                        user.LoginId = ValidationUtility.ToString(reader["LOGIN_ID"]);
                        user.EmailId = ValidationUtility.ToString(reader["EMAIL_ID"]);
                        // This stamp is what the notices describe as the time the account was
                        // added; DisableUser overwrites the same column when it disables the
                        // account.
                        user.LastUpdateDatetimeStamp = ValidationUtility.ToDateTime(reader["LAST_UPDATE_DATETIME_STAMP"].ToString());
                        UserList.Add(user);
                    }
                }
            }
            log.Debug("UserModel GetTempLoginId() End");
            return UserList;
        }

        /// <summary>
        /// Picks Permanent, ACTIVE accounts under the same role rule as GetTempLoginId and returns
        /// login ids only, one per matching USER_MASTER row.
        /// </summary>
        public List<string> GetRegLoginId()
        {
            log.Debug("UserModel GetRegLoginId() Start");
            List<string> RegLoginIdList = new List<string>();
            string query = "Select LOGIN_ID from USER_MASTER where [ACCOUNT_TYPE] = 'Permanent' AND [STATUS] = 'ACTIVE' AND ID IN (SELECT USER_ID FROM ROLE_USER_DETAIL WHERE role_ID NOT IN (SELECT ID FROM ROLE_MASTER WHERE ROLE_NAME IN ('SUPERADMIN', 'ADMIN'))) AND ID NOT IN (SELECT USER_ID FROM ROLE_USER_DETAIL WHERE role_ID IN (SELECT ID FROM ROLE_MASTER WHERE ROLE_NAME IN ('SUPERADMIN', 'ADMIN')))";

            string LoginId = "";
            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    while (reader.Read())
                    {
                        LoginId = ValidationUtility.ToString(reader["LOGIN_ID"]);
                        RegLoginIdList.Add(LoginId);
                    }
                }
            }
            log.Debug("UserModel GetRegLoginId() End");
            return RegLoginIdList;
        }

        /// <summary>
        /// GROUP BY makes each login id appear once however many session rows it has. The order is
        /// not fixed because the query has no ORDER BY.
        /// </summary>
        public List<string> GetallLoginIDofUserSession()
        {
            log.Debug("UserModel GetallLoginIDofUserSession() Start");
            List<string> LoginIdList = new List<string>();
            string query = "Select LOGIN_ID from USER_SESSION_LOGIN GROUP BY LOGIN_ID";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    string tempstr = "";
                    while (reader.Read())
                    {
                        tempstr = ValidationUtility.ToString(reader["LOGIN_ID"]);
                        LoginIdList.Add(tempstr);
                    }
                }
            }
            log.Debug("UserModel GetallLoginIDofUserSession() End");
            return LoginIdList;
        }

        /// <summary>
        /// Returns each listed login id with its latest LOGIN_DATETIME_STAMP, aliased
        /// CREATE_DATETIME_STAMP and stored in CreateDatetimeStamp. Ids with no session row are
        /// absent from the result.
        /// </summary>
        public List<UserDTO> GetLoginAsLastLogin(StringBuilder loginList)
        {
            log.Debug("UserModel GetLoginAsLastLogin() Start");
            List<UserDTO> UserList = new List<UserDTO>();
            // The builder is pasted into the IN list followed by an empty quoted string, so it
            // must hold quoted ids that each end in a comma: 'a','b', yields IN ('a','b',''). An
            // empty builder yields IN (''), which matches only a blank login id.
            string query = "select LOGIN_ID, MAX(LOGIN_DATETIME_STAMP) as CREATE_DATETIME_STAMP from USER_SESSION_LOGIN where LOGIN_ID in (" + loginList + "'') group by LOGIN_ID";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    while (reader.Read())
                    {
                        UserDTO user = new UserDTO();
                        user.LoginId = ValidationUtility.ToString(reader["LOGIN_ID"]);
                        user.CreateDatetimeStamp = ValidationUtility.ToDateTime(reader["CREATE_DATETIME_STAMP"].ToString());                       
                        UserList.Add(user);
                    }
                }
            }
            log.Debug("UserModel GetLoginAsLastLogin() End");
            return UserList;
        }

        /// <summary>
        /// Looks up email and last-update stamp for the listed login ids; loginList must take the
        /// same comma-terminated form as in GetLoginAsLastLogin. Unknown ids simply produce no row.
        /// </summary>
        public List<UserDTO> GetUserDetailLoginId(StringBuilder loginList)
        {
            log.Debug("UserModel GetUserDetailLoginId() Start");
            List<UserDTO> UserList = new List<UserDTO>();
            string query = "select LOGIN_ID, EMAIL_ID, LAST_UPDATE_DATETIME_STAMP from USER_MASTER where LOGIN_ID in (" + loginList + "'')";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    while (reader.Read())
                    {
                        UserDTO user = new UserDTO();
                        user.LoginId = ValidationUtility.ToString(reader["LOGIN_ID"]);
                        user.EmailId = ValidationUtility.ToString(reader["EMAIL_ID"]);
                        user.LastUpdateDatetimeStamp = ValidationUtility.ToDateTime(reader["LAST_UPDATE_DATETIME_STAMP"].ToString());
                        UserList.Add(user);
                    }
                }
            }
            log.Debug("UserModel GetUserDetailLoginId() End");
            return UserList;
        }

        public void DisableUser(string loginId)
        {
            log.Debug("UserModel DisableUser() Start");
            // Sets STATUS to 'Disable' and stamps the current local time. Both values come from
            // SQLUtility helpers whose output is placed straight into the statement text.
            string query = "Update USER_MASTER set Status='Disable', Last_Update_DateTime_Stamp= " + SQLUtility.getDateTime(System.DateTime.Now) + " where LOGIN_ID=" + SQLUtility.getString(loginId);

            base.ExecuteUpdate(query);
            log.Debug("UserModel DisableUser() End");
        }
        
        /// <summary>
        /// Reads WAKE_UP_TIME from the first TIME_SPENT row; an empty table gives 0.
        /// </summary>
        public int GetWakeUpTime()
        {
            log.Debug("UserModel GetWakeUpTime() Start");
            int count = 0;
            string query = "Select WAKE_UP_TIME from TIME_SPENT";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    if (reader.Read())
                    {
                        count = ValidationUtility.ToInteger(reader["WAKE_UP_TIME"].ToString());
                    }
                }
            }
            log.Debug("UserModel GetWakeUpTime() End");
            return count;
        }

        /// <summary>
        /// Returns EMAIL_ID for the login id, or an empty string when no row matches. If several
        /// rows share the id, only the first row read is used.
        /// </summary>
        public string GetEmailId(string loginId)
        {
            log.Debug("UserModel GetEmailId() Start");
            string query = "Select EMAIL_ID from USER_MASTER where LOGIN_ID = " + SQLUtility.getString(loginId);
            string emailId = "";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    if (reader.Read())
                    {
                        emailId = ValidationUtility.ToString(reader["EMAIL_ID"]);
                    }
                }
            }
            log.Debug("UserModel GetEmailId() End");
            return emailId;
        }

        /// <summary>
        /// Reads SLEEP_TIME from the first TIME_SPENT row, and also gives 0 when the table is
        /// empty.
        /// </summary>
        public int GetSleepTime()
        {
            log.Debug("UserModel GetSleepTime() Start");
            int count = 0;
            string query = "Select SLEEP_TIME from TIME_SPENT";

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    if (reader.Read())
                    {
                        count = ValidationUtility.ToInteger(reader["SLEEP_TIME"].ToString());
                    }
                }
            }
            log.Debug("UserModel GetSleepTime() End");
            return count;
        }

        public ServiceStatusTableDTO GetServiceLastUpdateTime(string serviceName)
        {
            log.Debug("UserModel GetServiceLastUpdateTime() Start");
            // Selects every column of the SERVICE_STATUS_TABLE rows for this service; turning them
            // into the DTO is left to ServiceStatusTableRowMapper through the base
            // ExecuteQueryObject.
            String selectQuery = "select * from dbo.SERVICE_STATUS_TABLE where SERVICE_NAME = " + SQLUtility.getString(serviceName) + " ";

            ServiceStatusTableRowMapper serviceStatusTableMapper = new ServiceStatusTableRowMapper();
            return base.ExecuteQueryObject(selectQuery, serviceStatusTableMapper);
        }

        /// <summary>
        /// Rewrites the status row for the service in one statement: DOWN_COUNT and
        /// SERVICE_INTERVEL_SEC take the given values, and the stamp takes the current local time.
        /// As an UPDATE, it adds no row when the service name is not present.
        /// </summary>
        public void UpdateServiceStatus(String serviceName, int serviceInterval, int downCount)
        {
            String updateQuery = "update SERVICE_STATUS_TABLE set DOWN_COUNT = " + SQLUtility.getInteger(downCount) +
                " , LAST_UPDATE_DATETIME_STAMP = " + SQLUtility.getDateTime(DateTime.Now) +
                " , SERVICE_INTERVEL_SEC = " + SQLUtility.getInteger(serviceInterval) + " where SERVICE_NAME = " + SQLUtility.getString(serviceName) + " ";

            base.ExecuteUpdate(updateQuery);
            log.Debug("UserModel UpdateServiceStatus() End");
        }

        /// <summary>
        /// Adds one GL_FEDRAMP_SERVICE_LOG row. The process time and both audit stamps each read
        /// DateTime.Now separately, so they can differ by a few ticks.
        /// </summary>
        public void InsertMsLog(string process, string description)
        {
            log.Debug("UserModel InsertMsLog() Start");
            // Cuts process to 50 characters and description to 250 before they are quoted into the
            // insert.
            process = ValidationUtility.TruncateString(process, 50);
            description = ValidationUtility.TruncateString(description, 250);
            string query = "INSERT INTO [GL_FEDRAMP_SERVICE_LOG]([PROCESS_TIME] ,[PROCESS],[PROCESS_DESCRIPTION],[CREATE_DATEtIME_STAMP],[LAST_UPDATE_DATETIME_STAMP]) " +
                 " VALUES(" + SQLUtility.getDateTime(System.DateTime.Now) + "," + SQLUtility.getString(process) + "," + SQLUtility.getString(description) + "," +
                 SQLUtility.getDateTime(System.DateTime.Now) + "," + SQLUtility.getDateTime(System.DateTime.Now) + ")";
            base.ExecuteUpdate(query);
            log.Debug("UserModel InsertMsLog() End");
        }

        public List<string> GetReceiverList()
        {
            // Returns the email ids of 'Active' users who hold SUPERADMIN or ADMIN. The join
            // yields one row per matching role, so a user holding both roles is listed twice, and
            // passing the list straight to SendInfoMailService adds that address twice to the To
            // list.
            string query = "SELECT RUD.USER_ID, UM.EMAIL_ID FROM ROLE_USER_DETAIL RUD INNER JOIN USER_MASTER UM ON " +
                        "RUD.USER_ID = UM.ID  WHERE UM.STATUS = 'Active' AND (ROLE_ID IN (SELECT ID FROM ROLE_MASTER WHERE ROLE_NAME IN ('SUPERADMIN', 'ADMIN')))";

            List<string> emailList = new List<string>();
            string emailAdd = "";
            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    while (reader.Read())
                    {
                        emailAdd = ValidationUtility.ToString(reader["EMAIL_ID"]);
                        emailList.Add(emailAdd);
                    }
                }
            }
            return emailList;
        }

        /// <summary>
        /// Builds and sends one HTML summary that lists every disabled user in DisabledDetail to
        /// all receivers. Each key that is present adds a numbered section, and each section reads
        /// its limit fresh from TIME_SPENT. Any exception, such as a bad address, a missing logo
        /// file or an SMTP failure, is logged and recorded through InsertMsLog instead of being
        /// thrown.
        /// </summary>
        public void SendInfoMailService(Hashtable DisabledDetail, List<string> receiverList)
        {
            log.Info("UserModel SendInfoMailService method is Start.");
            try
            {
                // The parameterless SmtpClient takes host, port and credentials from the
                // application's mail configuration; the 10000 ms timeout bounds the synchronous
                // Send.
                SmtpClient client = new SmtpClient();
                client.Timeout = 10000;
                MailMessage mailMessage = new MailMessage();
                mailMessage.IsBodyHtml = true;

                foreach(string emailId in receiverList)
                {
                    // A malformed address makes MailAddress throw, which skips the whole send and
                    // goes to the catch block. With an empty receiver list, Send later throws
                    // because there are no recipients, and the catch records that too.
                    mailMessage.To.Add(new System.Net.Mail.MailAddress(emailId));
                }
                
                StringBuilder stringBuilder = new StringBuilder();
               
                string userKeyword = "";
                // Count here is the number of keys, not of users. One key holding five users still
                // gets the singular wording, while two keys with one user each get the plural.
                if (DisabledDetail.Count > 1)
                {
                    userKeyword = "s";
                }
               
                mailMessage.Subject = "OPTIAM To Notify: The User" + userKeyword + " disabled in HECMTEST";
                stringBuilder.Append("<strong> Hi Team, </strong> <br/> <br/>");
                stringBuilder.Append("The user" + userKeyword + " has been disabled successfully in OPTIAM <br/><br/> ");

                if (DisabledDetail.ContainsKey("TempUser"))
                {
                    int DisableTime = this.GetUserDisableTime();
                    // The cast requires the value to be a List<UserDTO>; anything else throws
                    // InvalidCastException, and no mail is sent.
                    List<UserDTO> userList = (List<UserDTO>)DisabledDetail["TempUser"];
                    stringBuilder.Append("<b>Following temporary user has been disabled:- </b> <br/><br/> ");

                    int i = 0;
                    foreach (UserDTO user in userList)
                    {
                        i = i + 1;
                        stringBuilder.Append(i + ") Login ID:- " + user.LoginId + " <br/> ");
                        stringBuilder.Append("Reason:- The " + user.LoginId + " is a temporary user and was added in our OPTIAM system at "
                          + user.LastUpdateDateTimeString + " which exceeds the temporary time limit ( i.e. " + DisableTime
                          + " minutes). Hence " + user.LoginId + " has been disabled. <br/><br/>");
                    }
                    stringBuilder.Append("<br/><br/>");
                }

                // This section's wording treats the stamp as the time a never-logged-in permanent
                // account was added; SendEmailToUsers maps the same key to the
                // PermanentNeverLoggedIn status.
                if (DisabledDetail.ContainsKey("RegUserWithLastUpdateTime"))
                {
                    stringBuilder.Append("<b>Following permanent user disabled :- </b><br/><br/> ");
                    int DisableTime = this.GetPermanentUserDisableTime();
                    List<UserDTO> userList = (List<UserDTO>)DisabledDetail["RegUserWithLastUpdateTime"];
                  
                    int i = 0;
                    foreach (UserDTO user in userList)
                    {
                        i = i + 1;
                        stringBuilder.Append(i + ") Login ID:- " + user.LoginId + " <br/> ");
                        stringBuilder.Append("Reason:- The " + user.LoginId + " is a permanent user and was added OPTIAM at " + user.LastUpdateDateTimeString
                          + " and he/she has not been logged in since then . So we have taken the create_date (ie. the date of User being added to the system) "
                          + "which exceeds the permanent time limit (i.e. " + DisableTime + " minutes). Hence " + user.LoginId + " has been disabled. <br/><br/> ");
                    }
                    stringBuilder.Append("<br/> <br/> ");
                }

                // This section's wording treats the stamp as the last login time; SendEmailToUsers
                // maps the same key to the plain Permanent status.
                if (DisabledDetail.ContainsKey("RegUserWithCreateTime"))
                {
                    stringBuilder.Append("<b> Following permanent user disabled :-</b> <br/><br/> ");
                    int DisableTime = this.GetPermanentUserDisableTime();
                    List<UserDTO> userList = (List<UserDTO>)DisabledDetail["RegUserWithCreateTime"];

                    int i = 0;

                    foreach (UserDTO user in userList)
                    {
                        i = i + 1;
                        stringBuilder.Append(i + ") Login ID:- " + user.LoginId + " <br/> ");
                        stringBuilder.Append("Reason:- The " + user.LoginId + " is a permanent user and last login time of " + user.LoginId + " (" + user.LastUpdateDateTimeString + ") in our OPTIAM system exceeds the permanent time limit (i.e. "
                           + DisableTime + " minutes). Hence " + user.LoginId + " has been disabled. <br/><br/> ");
                    }
                    stringBuilder.Append("<br/><br/>");
                }

                // AddHeaderandFooter wraps the section text in the page frame; the null encoding
                // argument leaves AlternateView to pick its default.
                AlternateView alternateView = AlternateView.CreateAlternateViewFromString(AddHeaderandFooter(stringBuilder.ToString()), null, MediaTypeNames.Text.Html);
                // The logo is read from the resource folder under the application base directory
                // on every send; a missing file throws, and the mail is not sent.
                System.Drawing.Image image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "HECMLogoxl.png"));
                ImageConverter converter = new ImageConverter();
                // ImageConverter turns the loaded image into a byte array so that the logo can
                // travel as an in-memory linked resource.
                LinkedResource logoResource = new LinkedResource(new MemoryStream((Byte[])converter.ConvertTo(image, typeof(Byte[]))));
                // This content id must match cid:myImageID in AddHeaderandFooter, or the mail
                // client cannot place the logo in the body.
                logoResource.ContentId = "myImageID";
                logoResource.ContentType.MediaType = "image/png";
                logoResource.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                alternateView.LinkedResources.Add(logoResource);
                mailMessage.AlternateViews.Add(alternateView);
                // Mono's SmtpClient drops the linked logo when a lone alternate view is all the
                // message holds; an empty body makes it send the view with its resources.
                mailMessage.Body = "";
                mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                // Asks the server for a delivery status notice only when delivery fails; servers
                // are free to ignore the request.
                mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                client.Send(mailMessage);
                client.Dispose();
            }
            catch (Exception ex)
            {
                log.Error("Exception during SendInfoMailService-->>", ex);
                try
                {
                    // The same fixed description is recorded for any failure; the exception itself
                    // goes only to the Error log entry above.
                    InsertMsLog("Exception", "Mail does not sent due to sender is not authenticated.");
                }
                catch (DatabaseException e)
                {
                    // Only a DatabaseException from the log insert is caught here; any other
                    // exception thrown by InsertMsLog leaves this method.
                    log.Error(e);
                }
            }
        }

        /// <summary>
        /// Wraps msg in a fixed HTML frame: the logo by content id, a coloured bar, the message, a
        /// link to the configured URL, a contact mail address and phone from EmailSetting, and a
        /// send-time line. msg is inserted as raw HTML, so callers pass markup rather than plain
        /// text.
        /// </summary>
        public string AddHeaderandFooter(string msg)
        {
            // EMAIL_SETTINGS is read on every call, so each notice built costs one more database
            // query.
            EmailDTO dto = this.EmailSetting();
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(@"<html><body><table border='0' cellspacing='0' cellpadding='10' width='600'>");
            stringBuilder.Append(@"<tbody><tr><td>");
            stringBuilder.Append("<div style='padding:10px'><img src=cid:myImageID /></div>");
            stringBuilder.Append("<div style='height:25px;background-color:#10528f'></div><br></tr></td>");
            stringBuilder.Append("<table style='width:100%;font-size:12px'>");
            stringBuilder.Append(@"<tbody><tr><td style='text-align:left;padding-top:0px'>");
            stringBuilder.Append(msg);
            stringBuilder.Append(@"</td></tr><tr><td style='text-align:left;padding-top:0px'><br>");
            stringBuilder.Append("<a href= '" + dto.Url + "' target='_blank'>View Now</a></td></tr><tr>");
            stringBuilder.Append(@"</tr> <tr><td style='text-align:left;padding-top:0px'> <br>Thank you,<br>OPTIAM Customer Service<br>");
            stringBuilder.Append("<a href='mailTo:" + dto.EmailAddress + "' target='_blank'>" + dto.EmailAddress + "</a>");
            DateTime dateTime = System.DateTime.Now;
            var month = dateTime.ToString("MMMM");
            var time = dateTime.ToString("hh:mm tt");
            // The send time is the local DateTime.Now shown as weekday, full month name, day, year
            // and a 12-hour hh:mm time; the month name and AM/PM follow the current culture, and
            // the trailing EST is fixed text that does not depend on the machine's time zone.
            stringBuilder.Append("</td></tr></tbody></table><p style='font-size:12px'><br><br>This email was sent on " + dateTime.DayOfWeek + " " + month + " " + dateTime.Day + ", " + dateTime.Year + " @ " + time + " EST");
            stringBuilder.Append(@"</p><br>This message is intended for designated recipients only.  If you have received this message in error, please delete the original and all copies and notify the sender immediately.  Federal law prohibits the disclosure or other use of this information.<br><br><br>");
            stringBuilder.Append("<p style='text-align:center;margin:auto;padding:10px 20px 10px;border-top:1px solid #c2c2c2;font-size:12px;background:#efefef;color:#777'>This notification email was sent from an authorized system");
            stringBuilder.Append("<br>QUESTIONS? <a href='tel:" + dto.PhoneNo + "' value='" + dto.PhoneNo + "' target='_blank'>" + dto.PhoneNo + "</a></p>");
            stringBuilder.Append("<span class='HOEnZb'><font color='#888888'><p></p></font></span>");
            stringBuilder.Append(@"</td></tr></tbody>");
            stringBuilder.Append(@"</table></body></html>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads every EMAIL_SETTINGS row but keeps overwriting one DTO, so the last row read wins.
        /// With no rows, the DTO is returned as constructed.
        /// </summary>
        public EmailDTO EmailSetting()
        {
            string query = "Select * from [EMAIL_SETTINGS]";
            EmailDTO dto = new EmailDTO();

            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    while (reader.Read())
                    {
                        // Values are turned to text before ValidationUtility.ToString, so a NULL
                        // column becomes an empty string.
                        dto.Url = ValidationUtility.ToString(reader["URL"].ToString());
                        dto.PhoneNo = ValidationUtility.ToString(reader["PHONE_NO"].ToString());
                        dto.EmailAddress = ValidationUtility.ToString(reader["EMAIL_ADDRESS"].ToString());
                    }
                }
            }
            return dto;
        }

        /// <summary>
        /// Sends one notice to a single disabled user. "Temporary" and "PermanentNeverLoggedIn" get
        /// their own wording; any other status value gets the permanent-account wording for the
        /// last login. Failures are logged and recorded and never thrown, so one bad address does
        /// not stop the remaining users.
        /// </summary>
        public void SendInfoMailServicetoUsers(UserDTO UserDetail, string status, int DisableTime)
        {
            log.Info("UserModel SendInfoMailServicetoUsers method is Start.");
            try
            {
                SmtpClient client = new SmtpClient();
                client.Timeout = 10000;
                MailMessage mailMessage = new MailMessage();
                mailMessage.IsBodyHtml = true;
                // To.Add(string) parses the address. A null, empty or malformed EmailId throws
                // here, and the catch below records the failure for this user only.
                mailMessage.To.Add(UserDetail.EmailId);
                StringBuilder stringBuilder = new StringBuilder();
                mailMessage.Subject = "OPTIAM To Notify: You are disabled in OPTIAM";

                stringBuilder.Append("<strong> Hi " + UserDetail.LoginId + ", </strong> <br/> <br/>");
                stringBuilder.Append("Unfortunately, you are being disabled due to Security services.<br/><br/>");

                // status is matched by exact, case-sensitive string equality. SendEmailToUsers
                // passes Temporary, PermanentNeverLoggedIn or Permanent, and the last falls to the
                // else branch.
                if (status == "Temporary")
                {
                    stringBuilder.Append("As you are the temporary user, you are added in our system at " + UserDetail.LastUpdateDateTimeString + " which exceeds the temporary time limit (i.e. " + DisableTime + " minutes). So you have been disabled in OPTIAM.<br/>");
                }
                else if (status == "PermanentNeverLoggedIn")
                {
                    stringBuilder.Append("As you are the permanent user, you are added in our system at " + UserDetail.LastUpdateDateTimeString + " and have not logged in since then, which exceeds the permanent time limit (i.e. " + DisableTime + " minutes). So you have been disabled in OPTIAM.<br/>");
                }
                else
                {
                    stringBuilder.Append("As you are the permanent user, your last login time ( " + UserDetail.LastUpdateDateTimeString + " ) in our system exceeds the permanent time limit ( i.e. " + DisableTime + " minutes). So you have been disabled in OPTIAM.<br/>");
                }

                stringBuilder.Append("<br/><br/>");

                AlternateView alternateView = AlternateView.CreateAlternateViewFromString(AddHeaderandFooter(stringBuilder.ToString()), null, MediaTypeNames.Text.Html);
                // Uses the same logo loading and cid wiring as SendInfoMailService. The file is
                // read again for each user, so a batch of n users reads it n times.
                System.Drawing.Image image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "HECMLogoxl.png"));
                ImageConverter converter = new ImageConverter();
                LinkedResource logoResource = new LinkedResource(new MemoryStream((Byte[])converter.ConvertTo(image, typeof(Byte[]))));
                logoResource.ContentId = "myImageID";
                logoResource.ContentType.MediaType = "image/png";
                logoResource.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                alternateView.LinkedResources.Add(logoResource);
                mailMessage.AlternateViews.Add(alternateView);
                // Mono's SmtpClient drops the linked logo when a lone alternate view is all the
                // message holds; an empty body makes it send the view with its resources.
                mailMessage.Body = "";
                mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                client.Send(mailMessage);
                client.Dispose();
                // Reached only after a successful Send; a failure is logged from the catch and
                // writes no End entry.
                log.Info("UserModel SendInfoMailServicetoUsers method is End.");
            }
            catch (Exception ex)
            {
                log.Error("Exception during SendInfoMailServicetoUsers-->>", ex);
                try
                {
                    InsertMsLog("Exception", "Mail does not sent to user.");
                }
                catch (DatabaseException e)
                {
                    log.Error(e);
                }
            }
        }

        /// <summary>
        /// Walks the three keys in order (temporary, never-logged-in permanent, other permanent)
        /// and sends one personal notice per user, reading the matching limit once per key.
        /// Per-user mail failures are handled inside SendInfoMailServicetoUsers, so the outer catch
        /// mainly sees cast failures or errors from the limit queries. Every path returns null.
        /// </summary>
        public string SendEmailToUsers(Hashtable DisabledDetail)
        {
            log.Info("UserModel SendEmailToUsers method is Start.");
            try
            {
                if (DisabledDetail.ContainsKey("TempUser"))
                {   
                    List<UserDTO> userList = (List<UserDTO>)DisabledDetail["TempUser"];
                    int DisableTime = this.GetUserDisableTime();
                    foreach (UserDTO user in userList)
                    {
                        this.SendInfoMailServicetoUsers(user, "Temporary", DisableTime);
                    }
                }

                if (DisabledDetail.ContainsKey("RegUserWithLastUpdateTime"))
                {
                    List<UserDTO> userList = (List<UserDTO>)DisabledDetail["RegUserWithLastUpdateTime"];
                    int DisableTime = this.GetPermanentUserDisableTime();
                    foreach (UserDTO user in userList)
                    {
                        // RegUserWithLastUpdateTime maps to PermanentNeverLoggedIn, which matches
                        // the added-but-never-logged-in wording the summary uses for this key.
                        this.SendInfoMailServicetoUsers(user, "PermanentNeverLoggedIn", DisableTime);
                    }
                }

                if (DisabledDetail.ContainsKey("RegUserWithCreateTime"))
                {
                    List<UserDTO> userList = (List<UserDTO>)DisabledDetail["RegUserWithCreateTime"];

                    int DisableTime = this.GetPermanentUserDisableTime();
                    foreach (UserDTO user in userList)
                    {
                        // Any status other than the two named ones selects the last-login wording
                        // in SendInfoMailServicetoUsers.
                        this.SendInfoMailServicetoUsers(user, "Permanent", DisableTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reaching this point ends the walk, so users in any later list get no notice.
                log.Error("Exception occured in SendEmailToUsers", ex);
                try
                {
                    InsertMsLog("Exception", "Mail does not sent to user.");
                }
                catch (DatabaseException e)
                {
                    log.Error(e);
                }
            }
            log.Info("UserModel SendEmailToUsers method is End.");
            return null;
        }

        public void DeleteWebServiceStatus(DateTime previousDate)
        {
            log.Info("UserModel DeleteWebServiceStatus method is Start.");
            // The strict less-than keeps rows stamped exactly at previousDate; every older
            // service-log row is removed in one statement.
            string deleteQuery = "delete from GL_FEDRAMP_SERVICE_LOG where CREATE_DATEtIME_STAMP < "+SQLUtility.getDateTime(previousDate);
            base.ExecuteUpdate(deleteQuery);
            log.Info("UserModel DeleteWebServiceStatus method is End.");
        }

        /// <summary>
        /// Reads IS_MAIL_SEND from every TIME_SPENT row, and the last row read wins; an empty table
        /// returns false.
        /// </summary>
        public bool GetIsMailSendValue()
        {
            string query = "SELECT IS_MAIL_SEND FROM TIME_SPENT";
            bool IS_MAIL_SEND = false;
            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(query, tmpCon))
                {
                    while (reader.Read())
                    {
                        IS_MAIL_SEND = ValidationUtility.ToY_NBool(reader["IS_MAIL_SEND"].ToString());
                    }
                }
            }
            return IS_MAIL_SEND;
        }

        /// <summary>
        /// Looks up the error row by its unique code. ORDER BY ID DESC with a single Read keeps the
        /// row with the highest ID when several share the code, and no match returns a new,
        /// unfilled ErrorDTO rather than null.
        /// </summary>
        public ErrorDTO GetErrorDetailbyUniqueErrorCode(String errorCode)
        {
            ErrorDTO errorDTO = new ErrorDTO();

            // WITH(NOLOCK) reads without taking shared locks, so rows from uncommitted
            // transactions can be returned.
            String selectQuery = "select * from dbo.ERROR_MASTER WITH(NOLOCK) where UNIQUE_ERROR_CODE = " + SQLUtility.getString(errorCode) + " order by ID desc";
            using (System.Data.SqlClient.SqlConnection tmpCon = this.OpenConnection())
            {
                using (System.Data.SqlClient.SqlDataReader reader = base.ExecuteQuery(selectQuery, tmpCon))
                {
                    if (reader.Read())
                    {
                        errorDTO.Id = ValidationUtility.ToInteger(reader["ID"].ToString());
                        errorDTO.ExceptionErrorcode = ValidationUtility.ToString(reader["ERROR_CODE"]);
                        errorDTO.Errormessage = ValidationUtility.ToString(reader["ERROR_MESSAGE"]);
                        errorDTO.Errortype = ValidationUtility.ToString(reader["ERROR_TYPE"]);
                        errorDTO.CreateDatetimeStamp = ValidationUtility.ToDateTime(reader["CREATE_DATE"].ToString());
                        errorDTO.Createuser = ValidationUtility.ToString(reader["CREATE_USER"]);
                        errorDTO.LastUpdateDatetimeStamp = ValidationUtility.ToDateTime(reader["LAST_UPDATE"].ToString());
                        errorDTO.Lastupdateuser = ValidationUtility.ToString(reader["LAST_UPDATE_USER"]);
                        errorDTO.Description = ValidationUtility.ToString(reader["DESCRIPTION"]);
                        errorDTO.Solution = ValidationUtility.ToString(reader["SOLUTIONS"]);
                        // ShowErrorMessages is filled from the same ERROR_MESSAGE column as
                        // Errormessage.
                        errorDTO.ShowErrorMessages = ValidationUtility.ToString(reader["ERROR_MESSAGE"]);
                        errorDTO.Reason = ValidationUtility.ToString(reader["REASON"]);
                        errorDTO.UsedIn = ValidationUtility.ToString(reader["USED_IN"]);
                        errorDTO.LogicalError = ValidationUtility.ToString(reader["LOGICAL_ERRORS"]);
                        errorDTO.ServiceName = ValidationUtility.ToString(reader["SERVICE_NAME"]);
                    }
                }
            }
            return errorDTO;
        }
        #endregion
    }
}
