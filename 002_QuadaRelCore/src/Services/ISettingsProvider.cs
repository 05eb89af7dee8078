/*
 * Declares the app's settings: database host, name, login and maximum booking age, and SMTP
 * server, port, SSL, login, sender, receiver, subject and mail body.
 */
namespace QuadaRel.Core.Services
{
    public interface ISettingsProvider
    {
        #region Db Settings

        string Db_Host { get; set; }
        string Db_Database { get; set; }
        string Db_User { get; set; }
        string Db_Password { get; set; }
        /// <summary>
        /// Only a getter, so unlike the other database values it cannot be set through this
        /// interface.
        /// </summary>
        string Db_ConnectionString { get; }
        int Db_BookingsMaxAge { get; set; }

        #endregion

        #region SMTP

        string SMTP_Host { get; set; }
        int SMTP_Port { get; set; }
        bool SMTP_SSL { get; set; }
        bool SMTP_Authentication { get; set; }
        string SMTP_User { get; set; }
        string SMTP_Password { get; set; }
        string SMTP_Sender { get; set; }
        string SMTP_Receiver { get; set; }
        string SMTP_Subject { get; set; }
        string SMTP_MailBody { get; set; }

        #endregion
    }
}
