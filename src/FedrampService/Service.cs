/*
 * Runs the account-disabling job. Start sets a static flag under a lock and starts one background
 * thread that loops RunCycle, sleeping between cycles. Each cycle disables overdue temporary
 * accounts and two groups of permanent accounts, mails about them, logs the counts and rewrites
 * the service's status row. That row's stamp and interval, plus the last cycle's measured
 * duration, decide whether the service counts as running, both for ServiceStatus and for the down
 * count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Text;
using System.Threading;
using FedrampService.DTO;
using log4net;
using Model;
using SMART.Common.DTO;
using SMART.Common.Util;

namespace FedrampService
{
    /// <summary>
    /// The disabling job. Start sets cycles going on a thread of their own, once per process; each
    /// cycle disables the accounts past their limits, mails about them, and records itself in the
    /// service log and the service's SERVICE_STATUS_TABLE row.
    /// </summary>
    public class Service : IFedrampService
    {
        public const string ServiceName = "FedrampService";

        private static readonly ILog log = LogManager.GetLogger(typeof(Service));
        /// <summary>
        /// Both sync and running are static, so every Service instance in the process shares one
        /// flag.
        /// </summary>
        private static readonly object sync = new object();
        private static bool running;
        /// <summary>
        /// Holds the duration of the last finished cycle. It is 0 until a cycle ends, and IsRunning
        /// adds it as slack.
        /// </summary>
        private static double cycleSeconds;

        private readonly UserModel model = new UserModel();

        public void Start()
        {
            lock (sync)
            {
                // The check and the set happen under one lock, so two concurrent calls cannot both
                // start a thread. Nothing here sets running back to false.
                if (running)
                {
                    return;
                }
                running = true;
            }
            new Thread(RunCycles) { IsBackground = true }.Start();
        }

        public bool CheckFlag()
        {
            lock (sync)
            {
                return running;
            }
        }

        public string ServiceStatus()
        {
            ServiceStatusTableDTO status = model.GetServiceLastUpdateTime(ServiceName);
            return ServiceName + " is " + (IsRunning(status) ? "running" : "stopped") + ", last update " + status.LastUpdateDatetimeStamp + ", down count " + status.DownCount;
        }

        /// <summary>
        /// Running while the last update lies within the interval plus the time the last cycle took.
        /// </summary>
        private bool IsRunning(ServiceStatusTableDTO status)
        {
            // For example, an interval of 3600 and a last cycle of 12.5 s give a limit of 3612.5
            // s, so a stamp 3613 s old reads as stopped.
            return model.GetTimeDiff(status.LastUpdateDatetimeStamp).TotalSeconds <= status.ServiceIntervelSec + cycleSeconds;
        }

        private void RunCycles()
        {
            while (true)
            {
                // This is reset on each pass. If GetSleepTime throws, the sleep is Math.Max(0, 1)
                // = 1 s; if RunCycle throws, the value already read stays.
                int sleepTime = 0;
                try
                {
                    sleepTime = model.GetSleepTime();
                    RunCycle(sleepTime);
                }
                catch (Exception ex)
                {
                    log.Error("Exception during the disabling cycle", ex);
                    // The log write is guarded on its own, so its failure cannot escape and end
                    // the loop.
                    try
                    {
                        model.InsertMsLog("Exception", ex.Message);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(sleepTime, 1)));
            }
        }

        /// <summary>
        /// One cycle; serviceInterval (seconds) is the sleep that follows it.
        /// </summary>
        public void RunCycle(int serviceInterval)
        {
            log.Info("Service RunCycle() Start");
            Stopwatch watch = Stopwatch.StartNew();
            ServiceStatusTableDTO status = model.GetServiceLastUpdateTime(ServiceName);
            // This is judged before UpdateServiceStatus rewrites the stamp. If the service had
            // stopped, the down count grows by one, for example from 2 to 3.
            bool wasRunning = IsRunning(status);
            Hashtable disabled = new Hashtable();

            int tempLimit = model.GetUserDisableTime();
            // The comparison is strictly greater: with a limit of 60, an account last updated 61
            // minutes ago is disabled, and one at 60 is not.
            int temporary = Disable(disabled, "TempUser", model.GetTempLoginId().FindAll(user => model.GetTimeDiff(user.LastUpdateDatetimeStamp).TotalMinutes > tempLimit));

            // Permanent accounts that have logged in are judged by their last login, the others by
            // LAST_UPDATE_DATETIME_STAMP.
            int permanentLimit = model.GetPermanentUserDisableTime();
            List<string> sessionLoginIds = model.GetallLoginIDofUserSession();
            StringBuilder loggedIn = new StringBuilder();
            StringBuilder neverLoggedIn = new StringBuilder();
            // Each id goes into exactly one list as a quoted literal plus a comma. For example,
            // ann and O'Neil give 'ann','O''Neil',.
            foreach (string loginId in model.GetRegLoginId())
            {
                (sessionLoginIds.Contains(loginId) ? loggedIn : neverLoggedIn).Append(SQLUtility.getString(loginId) + ",");
            }
            List<UserDTO> byLastLogin = model.GetLoginAsLastLogin(loggedIn).FindAll(user => model.GetTimeDiff(user.CreateDatetimeStamp).TotalMinutes > permanentLimit);
            foreach (UserDTO user in byLastLogin)
            {
                // The compared time is copied here so that the date the mails print is that time.
                user.LastUpdateDatetimeStamp = user.CreateDatetimeStamp;
                user.EmailId = model.GetEmailId(user.LoginId);
            }
            int lastLogin = Disable(disabled, "RegUserWithCreateTime", byLastLogin);
            int neverLogged = Disable(disabled, "RegUserWithLastUpdateTime", model.GetUserDetailLoginId(neverLoggedIn).FindAll(user => model.GetTimeDiff(user.LastUpdateDatetimeStamp).TotalMinutes > permanentLimit));

            // Mail goes out only after all three groups are disabled, and only when at least one
            // group is non-empty and mailing is on.
            if (disabled.Count > 0 && model.GetIsMailSendValue())
            {
                model.SendInfoMailService(disabled, model.GetReceiverList());
                model.SendEmailToUsers(disabled);
            }
            model.InsertMsLog("Disable users", "Disabled " + temporary + " temporary/emergency, " + lastLogin + " permanent by last login, " + neverLogged + " permanent never logged in");
            // With LogRetentionDays set to 30, entries older than 30 days go. A missing or
            // non-numeric setting throws here, before the status row is updated.
            model.DeleteWebServiceStatus(DateTime.Now.AddDays(-int.Parse(ConfigurationManager.AppSettings["LogRetentionDays"])));
            // serviceInterval is the sleep about to follow, so the next IsRunning allows for it.
            model.UpdateServiceStatus(ServiceName, serviceInterval, status.DownCount + (wasRunning ? 0 : 1));
            cycleSeconds = watch.Elapsed.TotalSeconds;
            log.Info("Service RunCycle() End");
        }

        private int Disable(Hashtable disabled, string key, List<UserDTO> users)
        {
            foreach (UserDTO user in users)
            {
                model.DisableUser(user.LoginId);
            }
            // A key is stored only for a non-empty group, so disabled.Count counts groups, not
            // accounts.
            if (users.Count > 0)
            {
                disabled[key] = users;
            }
            return users.Count;
        }
    }
}
