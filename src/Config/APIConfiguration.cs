/*
 * Holds one API target's settings, bound as a list from the APIConfiguration section;
 * CurrentDateJob builds one RenleLioClient from each entry's Connection.
 */
using System;

namespace RenleLio.PRIME.DataSync.Config
{
    public class APIConfiguration
    {
        public required string Name { get; set; }
        /// <summary>
        /// Resolves to the Config.Environment enum, not System.Environment, because the enclosing
        /// namespace is searched before using directives.
        /// </summary>
        public required Environment Environment { get; set; }
        public required APIConnection Connection { get; set; }
    }
    public class APIConnection
    {
        public required string ApiEndpoint { get; set; }
        public required string ClientId { get; set; }
        public required string ClientSecret { get; set; }
        public required string UserName { get; set; }
        public required string Password { get; set; }
    }
}
