/*
 * Holds an account's login, mail address and two timestamps.
 */
using System;

namespace SMART.Common.DTO
{
    public class UserDTO
    {
        public string LoginId { get; set; }
        public string EmailId { get; set; }
        public DateTime LastUpdateDatetimeStamp { get; set; }
        public DateTime CreateDatetimeStamp { get; set; }

        /// <summary>
        /// LastUpdateDatetimeStamp as the mails print it.
        /// </summary>
        public string LastUpdateDateTimeString
        {
            // The pattern uses a 12-hour clock, so 14:05 prints as 02:05 PM. The separators and
            // the AM/PM text follow the current culture.
            get { return LastUpdateDatetimeStamp.ToString("MM/dd/yyyy hh:mm tt"); }
        }
    }
}
