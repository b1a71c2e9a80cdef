/*
 * Turns one SERVICE_STATUS_TABLE reader row into a ServiceStatusTableDTO by reading each column as
 * text and converting it leniently.
 */
using System.Data.SqlClient;
using SMART.Common.Model;
using SMART.Common.Util;

namespace FedrampService.DTO
{
    public class ServiceStatusTableRowMapper : IRowMapper<ServiceStatusTableDTO>
    {
        public ServiceStatusTableDTO MapRow(SqlDataReader reader)
        {
            ServiceStatusTableDTO dto = new ServiceStatusTableDTO();
            // A NULL column gives an empty string from ToString, and that converts to 0 or
            // DateTime's default instead of throwing.
            dto.DownCount = ValidationUtility.ToInteger(reader["DOWN_COUNT"].ToString());
            dto.LastUpdateDatetimeStamp = ValidationUtility.ToDateTime(reader["LAST_UPDATE_DATETIME_STAMP"].ToString());
            dto.ServiceIntervelSec = ValidationUtility.ToInteger(reader["SERVICE_INTERVEL_SEC"].ToString());
            return dto;
        }
    }
}
