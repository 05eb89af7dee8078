/*
 * Stores each setting as an entry of the dictionary passed in, keyed by the property's name, and
 * reads it back through one typed lookup that falls back to a fixed default. The connection string
 * is not stored but rebuilt from the four Db values on every read, so an edit to any of them
 * counts from the next read on.
 */
using MySqlConnector;
using System.Collections.Generic;

namespace QuadaRel.Core.Services
{
    /// <summary>
    /// Keeps every setting in the dictionary handed in; the app hands it its LocalSettings values,
    /// so the settings persist across starts.
    /// </summary>
    public class SettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Held by reference, not copied: every write goes straight into this dictionary, so anyone
        /// else holding the same dictionary sees it.
        /// </summary>
        private readonly IDictionary<string, object> values;

        public SettingsProvider(IDictionary<string, object> values)
        {
            this.values = values;
        }

        /// <summary>
        /// Returns unset both when the key is missing and when the stored object is not a T, so a
        /// value of another type never throws here. For example, an unset Db_BookingsMaxAge reads
        /// as 12 and an unset SMTP_Port reads as 25.
        /// </summary>
        private T Get<T>(string key, T unset) => values.TryGetValue(key, out var value) && value is T typed ? typed : unset;

        /// <summary>
        /// Adds the key or overwrites it. A null string is stored as null and reads back as the
        /// null default.
        /// </summary>
        private void Set(string key, object value) => values[key] = value;

        #region Db Settings

        public string Db_Host { get => Get<string>(nameof(Db_Host), null); set => Set(nameof(Db_Host), value); }
        public string Db_Database { get => Get<string>(nameof(Db_Database), null); set => Set(nameof(Db_Database), value); }
        public string Db_User { get => Get<string>(nameof(Db_User), null); set => Set(nameof(Db_User), value); }
        public string Db_Password { get => Get<string>(nameof(Db_Password), null); set => Set(nameof(Db_Password), value); }

        /// <summary>
        /// A missing value becomes an empty string, so the builder is never handed null.
        /// </summary>
        public string Db_ConnectionString => new MySqlConnectionStringBuilder
        {
            Server = Db_Host ?? "",
            Database = Db_Database ?? "",
            UserID = Db_User ?? "",
            Password = Db_Password ?? ""
        }.ConnectionString;

        public int Db_BookingsMaxAge { get => Get(nameof(Db_BookingsMaxAge), 12); set => Set(nameof(Db_BookingsMaxAge), value); }

        #endregion

        #region SMTP

        public string SMTP_Host { get => Get<string>(nameof(SMTP_Host), null); set => Set(nameof(SMTP_Host), value); }
        public int SMTP_Port { get => Get(nameof(SMTP_Port), 25); set => Set(nameof(SMTP_Port), value); }
        public bool SMTP_SSL { get => Get(nameof(SMTP_SSL), false); set => Set(nameof(SMTP_SSL), value); }
        public bool SMTP_Authentication { get => Get(nameof(SMTP_Authentication), false); set => Set(nameof(SMTP_Authentication), value); }
        public string SMTP_User { get => Get<string>(nameof(SMTP_User), null); set => Set(nameof(SMTP_User), value); }
        public string SMTP_Password { get => Get<string>(nameof(SMTP_Password), null); set => Set(nameof(SMTP_Password), value); }
        public string SMTP_Sender { get => Get<string>(nameof(SMTP_Sender), null); set => Set(nameof(SMTP_Sender), value); }
        public string SMTP_Receiver { get => Get<string>(nameof(SMTP_Receiver), null); set => Set(nameof(SMTP_Receiver), value); }
        public string SMTP_Subject { get => Get<string>(nameof(SMTP_Subject), null); set => Set(nameof(SMTP_Subject), value); }
        public string SMTP_MailBody { get => Get<string>(nameof(SMTP_MailBody), null); set => Set(nameof(SMTP_MailBody), value); }

        #endregion
    }
}
