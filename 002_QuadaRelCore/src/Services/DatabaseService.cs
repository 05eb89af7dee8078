/*
 * Base class for the MySQL services: it resolves the settings provider from the LightInject
 * container when a service is constructed. It also offers typed readers that find a column by name
 * and replace SQL NULL with a fallback: null for strings, dates and readDbUInt64, 0 for int and
 * decimal, and false for bool.
 */
using QuadaRel.Core.Helpers;
using LightInject;
using MySqlConnector;
using System;
using System.Text;

namespace QuadaRel.Core.Services
{
    public abstract class DatabaseService
    {
        protected ISettingsProvider currentSettingsProvider = IoC_Manager.ServiceContainer.GetInstance<ISettingsProvider>();

        protected string readDbString(MySqlDataReader reader, string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
                return reader.GetString(index);
            else return null;
        }

        protected int readDbInt32(MySqlDataReader reader, string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
                return reader.GetInt32(index);
            else return 0;
        }

        /// <summary>
        /// default for ulong? is null, so a NULL key reaches callers as null rather than 0.
        /// </summary>
        protected ulong? readDbUInt64(MySqlDataReader reader, string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
                return reader.GetUInt64(index);
            else return default;
        }

        /// <summary>
        /// The only reader without a NULL check; the services use it for keys such as buch_id,
        /// itm_id and buch_member.
        /// </summary>
        protected ulong readDbUInt64_notNull(MySqlDataReader reader, string name)
        {
            var index = reader.GetOrdinal(name);
            return reader.GetUInt64(index);
        }

        protected DateTime? readDbDateTime(MySqlDataReader reader, string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
                return reader.GetDateTime(index);
            else return null;
        }

        protected decimal readDbDecimal(MySqlDataReader reader, string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
                return reader.GetDecimal(index);
            else return 0;
        }

        protected bool readDbBool(MySqlDataReader reader, string name)
        {
            var index = reader.GetOrdinal(name);
            if (!reader.IsDBNull(index))
                return reader.GetBoolean(index);
            else return false;
        }

    }
}
