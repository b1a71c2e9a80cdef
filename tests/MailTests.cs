/*
 * Sets up a fixed set of accounts, runs one service cycle with mailing switched on, and checks the
 * mails captured by Mailbox. Both tests share RunCycleOnDisabledAccounts, which takes the notice
 * address of the never-logged-in user as its parameter. A normal address yields the full set of
 * mails. An empty one makes that user's notice fail, which must be logged while the other mails
 * still go out.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace FedrampService.Tests
{
    public class MailTests
    {
        /// <summary>
        /// With the 60 and 120 minute limits set by Reset, temp (61 minutes old), login (last
        /// session 121 minutes ago) and never (created 121 minutes ago, no session) are past their
        /// limits, while admin and superadmin are only summary recipients.
        /// </summary>
        private static List<string> RunCycleOnDisabledAccounts(string noticeAddress)
        {
            Db.Reset(60, 120, "Y");
            // Every captured mail is later checked for this help link, phone number and mail
            // address.
            Db.Scalar("update EMAIL_SETTINGS set URL = @p0, PHONE_NO = @p1, EMAIL_ADDRESS = @p2", "http://help.example.com/", "555-0100", "help@example.com");
            // Cleared so that only mails from this cycle are read back.
            Mailbox.Clear();
            DateTime now = DateTime.Now;
            Db.AddUser("admin", "Permanent", now, "ADMIN");
            Db.AddUser("superadmin", "Permanent", now, "SUPERADMIN");
            Db.AddUser("temp", "Temporary", now.AddMinutes(-61), "USER");
            Db.AddUser("login", "Permanent", now, "USER");
            // login was created just now, so only this session, 121 minutes old, puts it past the
            // 120 minute permanent limit.
            Db.AddLogin("login", now.AddMinutes(-121));
            Db.AddUser("never", "Permanent", now.AddMinutes(-121), "USER");
            Db.Scalar("update USER_MASTER set EMAIL_ID = @p0 where LOGIN_ID = 'never'", noticeAddress);
            // The interval argument is the value the cycle writes to the status row, as
            // ServiceTests checks with 30.
            new Service().RunCycle(3600);
            return Mailbox.Read();
        }

        [Fact]
        public void ACycleMailsTheAdministratorsAndEachDisabledUser()
        {
            List<string> mails = RunCycleOnDisabledAccounts("never@example.com");

            // Four mails are expected: one summary to the administrators plus one notice to each
            // of the three disabled users.
            Assert.Equal(4, mails.Count);
            string summary = Assert.Single(mails, mail => mail.Contains("Subject: OPTIAM To Notify: The Users disabled"));
            Assert.Contains("admin@example.com, superadmin@example.com", summary);
            Assert.Contains("Following temporary user has been disabled:- </b> <br/><br/> 1) Login ID:- temp <br/>", summary);
            Assert.Contains("temporary time limit ( i.e. 60 minutes). Hence temp has been disabled", summary);
            Assert.Contains("last login time of login (", summary);
            Assert.Contains("The never is a permanent user and was added OPTIAM at", summary);
            Assert.Contains("permanent time limit (i.e. 120 minutes). Hence never has been disabled", summary);
            foreach (string mail in mails)
            {
                Assert.Contains("href= 'http://help.example.com/'", mail);
                Assert.Contains(">help@example.com</a>", mail);
                Assert.Contains(">555-0100</a>", mail);
                Assert.Contains("content-type: multipart/related", mail);
                Assert.Contains("content-ID: <myImageID>", mail);
            }
            // Each user notice is worded for its account type, and the last-login notice cites the
            // 120 minute permanent limit.
            Assert.Contains("As you are the temporary user", Assert.Single(mails, mail => mail.Contains("To: temp@example.com")));
            Assert.Contains("As you are the permanent user", Assert.Single(mails, mail => mail.Contains("To: never@example.com")));
            Assert.Contains("( i.e. 120 minutes)", Assert.Single(mails, mail => mail.Contains("To: login@example.com")));
        }

        [Fact]
        public void AFailedNoticeIsLoggedAndTheOthersAreStillSent()
        {
            // The never user's notice cannot go to an empty address, leaving the summary and two
            // notices, and the failure is logged under the Exception process.
            List<string> mails = RunCycleOnDisabledAccounts("");

            Assert.Equal(3, mails.Count);
            Assert.Equal("Mail does not sent to user.", Db.Scalar("select PROCESS_DESCRIPTION from GL_FEDRAMP_SERVICE_LOG where PROCESS = 'Exception'"));
        }
    }
}
