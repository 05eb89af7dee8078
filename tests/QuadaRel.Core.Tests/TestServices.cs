/*
 * Shared setup and helpers for all test classes, imported through using static. The static
 * constructor runs once before first use. It sets the German culture, builds the settings from
 * environment variables with local defaults, and registers them and CompositionRoot in the app's
 * container, from which Get resolves services. The other helpers create members, articles and sale
 * models, run raw SQL and count the server's connections. They also read mails and PDF text back
 * for assertions. Parallel test runs are switched off for the assembly, as all tests share one
 * database, mail folder and container.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LightInject;
using MySqlConnector;
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using UglyToad.PdfPig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadaRel.Core.Tests
{
    /// <summary>
    /// Wires the services as the app does: a SettingsProvider over a dictionary pointing at this
    /// machine's MariaDB and SMTP server (set by test.sh), then CompositionRoot.
    /// </summary>
    public static class TestServices
    {
        public static readonly ISettingsProvider Settings;

        static TestServices()
        {
            // Both the default thread culture and the current culture are set, so decimals print
            // with a comma and month names print in German.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            // The dictionary starts empty, and every setting the tests need is set in the
            // initializer.
            Settings = new SettingsProvider(new Dictionary<string, object>())
            {
                Db_Host = Env("QUADAREL_DB_HOST", "127.0.0.1"),
                Db_Database = Env("QUADAREL_DB_NAME", "quadarel_test"),
                Db_User = Env("QUADAREL_DB_USER", "quadarel"),
                Db_Password = Env("QUADAREL_DB_PASSWORD", "quadarel"),
                SMTP_Host = "127.0.0.1",
                SMTP_Port = int.Parse(Env("QUADAREL_SMTP_PORT", "2525")),
                SMTP_Sender = "kantine@example.test",
                SMTP_Subject = "Abrechnung $Zeitraum",
                SMTP_MailBody = "Abrechnung vom $Startdatum bis $Enddatum"
            };
            // The settings instance is registered before the services of CompositionRoot are
            // added.
            IoC_Manager.ServiceContainer.RegisterInstance(Settings);
            IoC_Manager.ServiceContainer.RegisterFrom<CompositionRoot>();
        }

        public static string Maildir => Env("QUADAREL_MAILDIR", "/tmp/quadarel-mail");

        /// <summary>
        /// Returns the fallback when the variable is not set.
        /// </summary>
        private static string Env(string name, string unset) => Environment.GetEnvironmentVariable(name) ?? unset;

        public static T Get<T>() => IoC_Manager.ServiceContainer.GetInstance<T>();

        /// <summary>A word no other test uses, for searching and for mail addresses.</summary>
        public static string Token() => "q" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Each call opens its own connection, which is disposed at the end of the method.
        /// </summary>
        public static void Sql(string sql)
        {
            using var connection = new MySqlConnection(Settings.Db_ConnectionString);
            connection.Open();
            new MySqlCommand(sql, connection).ExecuteNonQuery();
        }

        /// <summary>The server's connections to the test database; a service that leaves one open makes it grow.</summary>
        public static long ServerConnections()
        {
            using var connection = new MySqlConnection(Settings.Db_ConnectionString);
            connection.Open();
            // COUNT is read back as a long.
            return (long)new MySqlCommand("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE DB = DATABASE()", connection).ExecuteScalar();
        }

        public static MemberModel NewMember(string name, string lastName, string mail = null)
        {
            // The matchcode is the two initials, so name and lastName must not be empty. The
            // service fills in MemberID.
            var member = new MemberModel { Name = name, LastName = lastName, Matchcode = name.Substring(0, 1) + lastName.Substring(0, 1), EMail = mail, ActiveStatus = true };
            Get<IMemberService>().NewMember(member);
            return member;
        }

        public static ArtikelModel NewArtikel(string description, decimal price, int taxId = 3)
        {
            // The short code is the first three characters of the description, so the description
            // needs at least three. The guest price is the member price plus 1.
            var artikel = new ArtikelModel(0, description.Substring(0, 3), description, price, price + 1, taxId, 0);
            Get<IArtikelService>().NewArtikel(artikel);
            return artikel;
        }

        /// <summary>A sale booked as VerkaufsDialog books it, on the given document date.</summary>
        public static BookingModel Sale(MemberModel member, ArtikelModel artikel, int quantity, DateTime documentDate,
            string creditAccount = "8400", int mwst = 19, DateTime? transactionDate = null, string type = "Verkauf")
        {
            // The gross total is the member price times the quantity, and the net is gross divided
            // by 1.19, rounded to two places. For example, 2 × 1.20 = 2.40 gross gives 2.02 net.
            // The id is 0, and the transaction date defaults to now.
            var gross = artikel.SellingPrice_Members * quantity;
            return new BookingModel(0, transactionDate ?? DateTime.Now, documentDate, artikel.ArtikelID, artikel.Description, 0,
                type, member.MemberID, member.FullName, null, member.VereinsfliegerAcct, creditAccount,
                artikel.SellingPrice_Members, Math.Round(gross / 1.19m, 2), gross, mwst, quantity, "Kommentar");
        }

        /// <summary>
        /// Blocks on the service task.
        /// </summary>
        public static List<BookingModel> AllBookings(bool hideExported = false, string sorting = null) =>
            Get<IBookingsService>().GetAllBookingsAsync(hideExported, sorting).Result.ToList();

        public static string PdfText(byte[] pdf)
        {
            using var document = PdfDocument.Open(pdf);
            // Joins all words of all pages with single spaces, so assertions match word sequences
            // whatever the layout.
            return string.Join(" ", document.GetPages().SelectMany(page => page.GetWords()).Select(word => word.Text));
        }

        /// <summary>The mails in the SMTP server's Maildir sent to the given address.</summary>
        public static List<string> MailsTo(string address) =>
            new[] { "new", "cur" }.Select(folder => Path.Combine(Maildir, folder)).Where(Directory.Exists)
                .SelectMany(Directory.GetFiles).Select(file => File.ReadAllText(file).Replace("\r\n", "\n"))
                .Where(mail => Regex.IsMatch(mail, @"^To: .*" + Regex.Escape(address), RegexOptions.Multiline)).ToList();

        /// <summary>The base64 PDF attachment of a MIME mail.</summary>
        public static byte[] PdfAttachment(string mail)
        {
            // Takes the first PDF part and skips its headers up to the blank line. It then cuts
            // the body at the next boundary marker and removes whitespace before base64-decoding.
            var part = mail.Substring(mail.IndexOf("Content-Type: application/pdf", StringComparison.Ordinal));
            part = part.Substring(part.IndexOf("\n\n", StringComparison.Ordinal) + 2);
            var body = part.Substring(0, part.IndexOf("--", StringComparison.Ordinal));
            return Convert.FromBase64String(Regex.Replace(body, @"\s", ""));
        }
    }
}
