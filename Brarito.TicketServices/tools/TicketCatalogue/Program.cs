// Builds the ticket catalogue the back end delivers to a kiosk: tickets-profile.data (the
// database, from catalogue/schema.sql and catalogue/sample.sql) and tickets-images.zip (from
// catalogue/images), written into the engine's data folder.
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Mono.Data.Sqlite;

namespace TicketCatalogue
{
    internal static class Program
    {
        /// <summary>
        /// Usage: TicketCatalogue.exe [--staged] [--kiosk ID] DATA_FOLDER. --staged writes the
        /// staged_ pair that a running ticket data service activates at its next refresh; --kiosk
        /// sets the kiosk id (store number) the engine keeps in the registry.
        /// </summary>
        private static int Main(string[] args)
        {
            var arguments = args.ToList();
            var staged = arguments.Remove("--staged");
            var at = arguments.IndexOf("--kiosk");
            if (at >= 0)
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Brarito\REDS\Kiosk Engine\Store", "ID", int.Parse(arguments[at + 1]));
                arguments.RemoveRange(at, 2);
            }
            if (arguments.Count != 1)
            {
                Console.WriteLine("usage: TicketCatalogue.exe [--staged] [--kiosk ID] DATA_FOLDER");
                return 1;
            }

            var source = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "catalogue");
            var folder = Directory.CreateDirectory(arguments[0]).FullName;
            var prefix = staged ? "staged_" : string.Empty;

            var database = Path.Combine(folder, prefix + "tickets-profile.data");
            File.Delete(database);
            using (var connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                foreach (var script in new[] { "schema.sql", "sample.sql" })
                    using (var command = new SqliteCommand(File.ReadAllText(Path.Combine(source, script)), connection))
                        command.ExecuteNonQuery();
            }

            var images = Path.Combine(folder, prefix + "tickets-images.zip");
            new FastZip().CreateZip(images, Path.Combine(source, "images"), false, null);

            Console.WriteLine("wrote {0} and {1}", database, images);
            return 0;
        }
    }
}
