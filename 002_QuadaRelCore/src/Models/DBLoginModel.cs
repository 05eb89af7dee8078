/*
 * Static holder for database name, host, user name and password, shared by the whole process.
 */
namespace QuadaRel.Core.Models
{
    public static class DBLoginModel
    {
        public static string DatabaseName { get; set; }
        public static string HostName { get; set; }

        public static string Username { get; set; }
        public static string Password { get; set; }        
    }
}
