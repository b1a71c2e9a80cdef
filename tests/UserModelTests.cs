/*
 * Tests UserModel queries against a database restored by Db.Reset. They cover role filtering in
 * the user and receiver lists and the disable stamp under a day-first culture. They also cover the
 * latest-session lookup, the TIME_SPENT settings with their fallbacks when the row is gone, and
 * service log truncation and pruning. The status row round trip and error lookup by unique code
 * finish the set.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Model;
using SMART.Common.DTO;
using Xunit;

namespace FedrampService.Tests
{
    public class UserModelTests
    {
        private readonly UserModel model = new UserModel();

        [Fact]
        public void UserListsLeaveOutAccountsHoldingAnAdminRole()
        {
            Db.Reset(60, 120, "N");
            DateTime stamp = DateTime.Now;
            Db.AddUser("temp", "Temporary", stamp, "USER");
            Db.AddUser("emergency", "Emergency", stamp, "USER");
            // mixed holds ADMIN as well as USER, and one admin role is enough to drop it from the
            // user lists and add it to the receivers.
            Db.AddUser("mixed", "Temporary", stamp, "ADMIN", "USER");
            Db.AddUser("admin", "Temporary", stamp, "ADMIN");
            Db.AddUser("perm", "Permanent", stamp, "USER");
            Db.AddUser("superadmin", "Permanent", stamp, "SUPERADMIN");
            Db.AddUser("perm-mixed", "Permanent", stamp, "SUPERADMIN", "USER");
            Db.AddUser("o'gone", "Temporary", stamp.AddDays(-9), "USER");
            // A day-first culture must not change the stamp that DisableUser writes.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                model.DisableUser("o'gone");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Only enabled temporary and emergency accounts without an admin role are listed, so
            // the disabled o'gone is absent.
            Assert.Equal(new[] { "emergency", "temp" }, model.GetTempLoginId().Select(user => user.LoginId).OrderBy(id => id));
            Assert.Equal(new[] { "perm" }, model.GetRegLoginId());
            Assert.Equal("Disable", Db.Status("o'gone"));
            // The stamp is parsed with the invariant culture and must fall within ten seconds of
            // now, so en-GB cannot have swapped day and month.
            DateTime disabledAt = Convert.ToDateTime(Db.Scalar("select LAST_UPDATE_DATETIME_STAMP from USER_MASTER where LOGIN_ID = @p0", "o'gone"), CultureInfo.InvariantCulture);
            Assert.InRange(model.GetTimeDiff(disabledAt).TotalSeconds, 0, 10);
            // Receivers are the mail addresses of every account holding ADMIN or SUPERADMIN,
            // mixed-role accounts included.
            Assert.Equal(new[] { "admin@example.com", "mixed@example.com", "perm-mixed@example.com", "superadmin@example.com" }, model.GetReceiverList().OrderBy(mail => mail));
        }

        [Fact]
        public void LastLoginIsTheLatestSessionOfEachListedLogin()
        {
            Db.Reset(60, 120, "N");
            DateTime last = new DateTime(2026, 3, 4, 5, 6, 7);
            Db.AddUser("a", "Permanent", last, "USER");
            Db.AddLogin("a", last.AddDays(-1));
            Db.AddLogin("a", last);
            // b and c have sessions but no user row, yet they are still listed among the session
            // login ids.
            Db.AddLogin("b", last);
            Db.AddLogin("c", last);

            Assert.Equal(new[] { "a", "b", "c" }, model.GetallLoginIDofUserSession().OrderBy(id => id));
            // The id list is quoted and comma-terminated; x has no session, so only a comes back,
            // with its later session as last login.
            UserDTO user = Assert.Single(model.GetLoginAsLastLogin(new StringBuilder("'a','x',")));
            Assert.Equal(last, user.CreateDatetimeStamp);
            // An empty id list yields an empty result.
            Assert.Empty(model.GetLoginAsLastLogin(new StringBuilder()));
            Assert.Equal("a@example.com", Assert.Single(model.GetUserDetailLoginId(new StringBuilder("'a',"))).EmailId);
            // An unknown login id gives an empty string, not null.
            Assert.Equal("", model.GetEmailId("nobody"));
        }

        [Fact]
        public void TimeSpentSettingsAndTheirNoRowDefaults()
        {
            Db.Reset(60, 120, "Y");
            Assert.Equal(60, model.GetUserDisableTime());
            Assert.Equal(120, model.GetPermanentUserDisableTime());
            Assert.Equal(3600, model.GetSleepTime());
            Assert.Equal(3600, model.GetWakeUpTime());
            Assert.True(model.GetIsMailSendValue());
            Assert.Equal("FedrampService.log", model.GetLogFileName());
            // GetTimeDiff is now minus the given stamp, so a stamp 90 minutes back gives 90.
            Assert.Equal(90, Math.Round(model.GetTimeDiff(DateTime.Now.AddMinutes(-90)).TotalMinutes));

            // Without the settings row every getter falls back to 0, false, an empty string or the
            // default DateTime.
            Db.Scalar("delete from TIME_SPENT");
            Assert.Equal(0, model.GetUserDisableTime());
            Assert.Equal(0, model.GetPermanentUserDisableTime());
            Assert.Equal(0, model.GetSleepTime());
            Assert.Equal(0, model.GetWakeUpTime());
            Assert.False(model.GetIsMailSendValue());
            Assert.Equal("", model.GetLogFileName());
            Assert.Equal(default(DateTime), model.GetLastUpdateDataTime());
            // Restores the settings row with mailing off for the tests that follow.
            Db.Reset(60, 120, "N");
        }

        [Fact]
        public void ServiceLogIsWrittenTruncatedAndPrunedBeforeTheBoundary()
        {
            Db.Reset(60, 120, "N");
            model.InsertMsLog("Test", new string('x', 300));
            // A 300 character description is stored cut to 250.
            Assert.Equal(250, Db.Scalar("select PROCESS_DESCRIPTION from GL_FEDRAMP_SERVICE_LOG where PROCESS = 'Test'").ToString().Length);

            DateTime boundary = new DateTime(2026, 1, 1, 12, 0, 0);
            string insert = "insert into GL_FEDRAMP_SERVICE_LOG (PROCESS, CREATE_DATETIME_STAMP) values (@p0, @p1)";
            Db.Scalar(insert, "before", boundary.AddSeconds(-1));
            Db.Scalar(insert, "boundary", boundary);
            // Pruning removes rows stamped strictly before the boundary and keeps the row stamped
            // exactly at it.
            model.DeleteWebServiceStatus(boundary);
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from GL_FEDRAMP_SERVICE_LOG where PROCESS = 'before'")));
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from GL_FEDRAMP_SERVICE_LOG where PROCESS = 'boundary'")));
        }

        [Fact]
        public void ServiceStatusIsReadBackAsUpdated()
        {
            // The interval 42 and down count 7 must read back unchanged, with the stamp set to
            // about now.
            model.UpdateServiceStatus("FedrampService", 42, 7);
            var status = model.GetServiceLastUpdateTime("FedrampService");
            Assert.Equal(42, status.ServiceIntervelSec);
            Assert.Equal(7, status.DownCount);
            Assert.InRange(model.GetTimeDiff(status.LastUpdateDatetimeStamp).TotalSeconds, 0, 10);
        }

        [Fact]
        public void ErrorLookupTakesTheHighestIdAndGivesAnEmptyErrorForAnUnknownCode()
        {
            Db.Reset(60, 120, "N");
            string insert = "insert into ERROR_MASTER (UNIQUE_ERROR_CODE, ERROR_CODE, ERROR_MESSAGE) values (@p0, @p1, @p2)";
            Db.Scalar(insert, "E1", "old", "Old message");
            // Both rows share code E1, and the later insert has the higher id, so its values are
            // returned.
            Db.Scalar(insert, "E1", "new", "New message");

            ErrorDTO error = model.GetErrorDetailbyUniqueErrorCode("E1");
            Assert.Equal("new", error.ExceptionErrorcode);
            Assert.Equal("New message", error.ShowErrorMessages);
            // An unknown code still returns an ErrorDTO, with Id 0 and a null message.
            Assert.Equal(0, model.GetErrorDetailbyUniqueErrorCode("E2").Id);
            Assert.Null(model.GetErrorDetailbyUniqueErrorCode("E2").Errormessage);
        }
    }
}
