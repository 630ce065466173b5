/*
 * Oracle login and query settings; CurrentDateJob builds the connection string from the first four
 * and formats Query once per meter.
 */
namespace RenleLio.PRIME.DataSync.Config
{
    public class PRIMEConfiguration
    {
        public required string UserId { get; set; }
        public required string Password { get; set; }
        public required string Server { get; set; }
        public required string Database { get; set; }
        public required string Query { get; set; }
    }
}
