/*
 * Holds a URL, a phone number and an email address as plain data.
 */
namespace SMART.Common.DTO
{
    public class EmailDTO
    {
        public string Url { get; set; }
        public string PhoneNo { get; set; }
        public string EmailAddress { get; set; }
    }
}
