using System;

namespace FedrampService.DTO
{
    /// <summary>
    /// One SERVICE_STATUS_TABLE row: when the service last finished a cycle, the interval it keeps
    /// between cycles, and how often it was found to have stopped.
    /// </summary>
    public class ServiceStatusTableDTO
    {
        public int DownCount { get; set; }
        public DateTime LastUpdateDatetimeStamp { get; set; }
        public int ServiceIntervelSec { get; set; }
    }
}
