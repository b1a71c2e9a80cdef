/*
 * Carries the fields of one error record: its code, message, type, description, solution, reason
 * and where it was used, together with create and last-update stamps and their users. Nothing in
 * it validates or fills the values.
 */
using System;

namespace SMART.Common.DTO
{
    public class ErrorDTO
    {
        public int Id { get; set; }
        public string ExceptionErrorcode { get; set; }
        public string Errormessage { get; set; }
        public string Errortype { get; set; }
        public DateTime CreateDatetimeStamp { get; set; }
        public string Createuser { get; set; }
        public DateTime LastUpdateDatetimeStamp { get; set; }
        public string Lastupdateuser { get; set; }
        public string Description { get; set; }
        public string Solution { get; set; }
        public string ShowErrorMessages { get; set; }
        public string Reason { get; set; }
        public string UsedIn { get; set; }
        public string LogicalError { get; set; }
        public string ServiceName { get; set; }
    }
}
