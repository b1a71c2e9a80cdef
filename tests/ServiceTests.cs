/*
 * Checks one service cycle's effect on accounts, the service log and the status row, and that a
 * stale status row raises the down count. The last test starts the hosts through Program.Open on a
 * separate thread and waits for their first cycle. It then calls the service over its client and
 * an HTTP GET, and always closes the hosts.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using FedrampService.SelfCall;
using Model;
using Xunit;

namespace FedrampService.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Used both to seed the status row before a cycle and to read it back afterwards.
        /// </summary>
        private readonly UserModel model = new UserModel();

        [Fact]
        public void ACycleDisablesExactlyTheAccountsPastTheirLimits()
        {
            Db.Reset(60, 120, "N");
            Mailbox.Clear();
            DateTime now = DateTime.Now;
            // With a 60 minute temporary limit, 61 minutes old is past it and 59 minutes is not.
            Db.AddUser("temp-old", "Temporary", now.AddMinutes(-61), "USER");
            Db.AddUser("temp-new", "Temporary", now.AddMinutes(-59), "USER");
            // Emergency accounts are held to the same limit as temporary ones, as the expected
            // disabled list shows.
            Db.AddUser("emergency-old", "Emergency", now.AddMinutes(-61), "USER");
            // admin-old is nine days old yet stays enabled because it holds the ADMIN role.
            Db.AddUser("admin-old", "Temporary", now.AddDays(-9), "ADMIN");
            Db.AddUser("login-old", "Permanent", now, "USER");
            Db.AddLogin("login-old", now.AddMinutes(-121));
            // Only the latest session counts: the nine-day-old one is ignored and the one at 119
            // minutes keeps login-new under 120.
            Db.AddUser("login-new", "Permanent", now.AddDays(-9), "USER");
            Db.AddLogin("login-new", now.AddDays(-9));
            Db.AddLogin("login-new", now.AddMinutes(-119));
            Db.AddUser("never-old", "Permanent", now.AddMinutes(-121), "USER");
            Db.AddUser("never-new", "Permanent", now.AddMinutes(-119), "USER");
            // The status row is stamped now with down count 5, so the cycle finds no gap and the
            // count stays 5.
            model.UpdateServiceStatus(Service.ServiceName, 60, 5);

            new Service().RunCycle(30);

            string[] accounts = { "admin-old", "emergency-old", "login-new", "login-old", "never-new", "never-old", "temp-new", "temp-old" };
            Assert.Equal(new[] { "emergency-old", "login-old", "never-old", "temp-old" }, accounts.Where(id => Db.Status(id) == "Disable"));
            // The log line counts each disable rule separately, here 2 temporary or emergency, 1
            // by last login and 1 never logged in.
            Assert.Equal("Disabled 2 temporary/emergency, 1 permanent by last login, 1 permanent never logged in",
                Db.Scalar("select PROCESS_DESCRIPTION from GL_FEDRAMP_SERVICE_LOG where PROCESS = 'Disable users'"));
            var status = model.GetServiceLastUpdateTime(Service.ServiceName);
            Assert.Equal(30, status.ServiceIntervelSec);
            Assert.Equal(5, status.DownCount);
            Assert.InRange(model.GetTimeDiff(status.LastUpdateDatetimeStamp).TotalSeconds, 0, 10);
            // Reset with N turns mailing off, so nothing reaches the mailbox.
            Assert.Empty(Mailbox.Read());
        }

        [Fact]
        public void ACycleAfterAStopCountsTheServiceDown()
        {
            Db.Reset(60, 120, "N");
            // A last update five minutes old against a 60 second interval is overdue, so the cycle
            // raises the down count from 5 to 6.
            Db.Scalar("update SERVICE_STATUS_TABLE set DOWN_COUNT = 5, LAST_UPDATE_DATETIME_STAMP = @p0, SERVICE_INTERVEL_SEC = 60 where SERVICE_NAME = @p1", DateTime.Now.AddMinutes(-5), Service.ServiceName);

            new Service().RunCycle(60);

            Assert.Equal(6, model.GetServiceLastUpdateTime(Service.ServiceName).DownCount);
        }

        [Fact]
        public void TheHostStartsTheJobThroughItsSelfCallAndAnswersOverSoapAndGet()
        {
            Db.Reset(60, 120, "N");
            Db.AddUser("temp-old", "Temporary", DateTime.Now.AddMinutes(-61), "USER");
            // Mono's ServiceHost.Open leaves a TransactionScope on its thread, so the hosts are
            // opened on a thread of their own rather than on the test's, which uses the database.
            ServiceHost[] hosts = null;
            Thread opener = new Thread(() => hosts = Program.Open());
            opener.Start();
            opener.Join();
            try
            {
                // The first cycle ends by writing the status row with SLEEP_TIME as its interval.
                for (int i = 0; i < 150 && model.GetServiceLastUpdateTime(Service.ServiceName).ServiceIntervelSec != 3600; i++)
                {
                    // 150 polls of 200 ms give the first cycle up to 30 seconds before the asserts
                    // run.
                    Thread.Sleep(200);
                }
                Assert.Equal("Disable", Db.Status("temp-old"));
                FedrampServiceClient client = new FedrampServiceClient();
                // Over SOAP, CheckFlag must return true and ServiceStatus must report the service
                // as running.
                Assert.True(client.CheckFlag());
                Assert.StartsWith("FedrampService is running", client.ServiceStatus());
                client.Close();
                // The GET on the start path only has to complete without throwing.
                new WebClient().DownloadString(ConfigurationManager.AppSettings["WebAddress"] + "/start");
            }
            finally
            {
                foreach (ServiceHost host in hosts)
                {
                    host.Close();
                }
            }
        }
    }
}
