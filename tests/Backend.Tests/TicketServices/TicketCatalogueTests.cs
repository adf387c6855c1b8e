/*
 * Drives the ticket services extension through TicketEngine, a kiosk engine process that takes
 * commands on standard input and whose printed replies are matched as text. The tests cover the
 * Load, Activate and Deactivate reports, the promotion of a staged catalogue into the data folder,
 * event orders for filters and sorts, table and image lookups, unpacking of image folders from a
 * staged zip, and the catalogue tool skipping rows without a key. They belong to the
 * TicketServices collection, whose definition turns parallel runs off. Several steps sleep for
 * fixed times so the refresh timer can act, which makes the results depend on timing.
 */
extern alias tickets;
using System;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using tickets::Brarito.TicketServices.Proxy;
using Xunit;

namespace Backend.Tests.TicketServices
{
    /// <summary>
    /// Joins the collection that runs without parallelism.
    /// </summary>
    [Collection("TicketServices")]
    public class TicketCatalogueTests
    {
        [Fact]
        public void LoadActivateAndResetBringUpTheServiceAndItsRefreshTimer()
        {
            using (var engine = new TicketEngine())
            {
                // Both ticket services each report 20 registered kernel functions.
                Assert.Contains("Brarito.TicketServices Load: 0 error(s)", engine.Startup);
                Assert.Contains("registered 20 kernel functions of Ticket Services", engine.Startup);
                Assert.Contains("registered 20 kernel functions of Ticket Data Service", engine.Startup);
                Assert.Contains("Brarito.TicketServices Activate: 0 error(s)", engine.Startup);
                var pages = engine.Run("pages");
                // Each preference page appears under its key with the "TicketServices_" prefix.
                foreach (var key in new[] { "General", "Email", "Locking", "PlaceOrder", "GetTickets" })
                    Assert.Contains("TicketServices_" + key, pages);

                // The staged pair delivered before the start was activated and taken up.
                Assert.Contains("returned true", engine.Run("call kernel.ticketsvcs_selltickets"));
                // The profile and its images now sit in the data folder under their unstaged
                // names.
                Assert.True(File.Exists(Path.Combine(engine.DataFolder, "tickets-profile.data")));
                Assert.True(File.Exists(Path.Combine(engine.DataFolder, "tickets-images", "e1.png")));

                Assert.Contains("Brarito.TicketServices Deactivate: 0 error(s)", engine.Run("deactivate"));
                // With the service deactivated, a new catalogue is staged.
                engine.StageCatalogue();
                Thread.Sleep(1500);
                // No timer is running, so the staged files stay in place and refreshifneeded
                // answers false.
                Assert.True(File.Exists(Path.Combine(engine.DataFolder, "staged_tickets-profile.data")));
                Assert.Contains("returned false", engine.Run("call kernel.ticketsvcs_refreshifneeded"));

                // Activate starts the timer, which refreshes at once and stages the new catalogue.
                Assert.Contains("Brarito.TicketServices Activate: 0 error(s)", engine.Run("activate"));
                // Gives the timer time for its first refresh, which takes up the staged profile.
                engine.Run("sleep 3000");
                Assert.False(File.Exists(Path.Combine(engine.DataFolder, "staged_tickets-profile.data")));
                Assert.Contains("returned true", engine.Run("call kernel.ticketsvcs_refreshifneeded"));
            }
        }

        [Fact]
        public void ViewsFollowTheFilterSortAndExcludedProductions()
        {
            using (var engine = new TicketEngine())
            {
                // Soonest first, the void (4) and open ended (6) events woven in at every fourth row.
                Assert.Contains("returned {1=1, 2=2, 3=3, 4=4, 5=5, 6=6}", engine.Run("call kernel.ticketsvcs_getbrowseevents"));
                // The carousel shows only events 1, 3 and 4.
                Assert.Contains("returned {1=1, 2=3, 3=4}", engine.Run("call kernel.ticketsvcs_getcarouselevents"));
                // Each check refreshes the views with a filter and sort, then reads the browse
                // list.
                Views(engine, "\"toppicks\", \"soonest\"", "{1=1, 2=3}");
                Views(engine, "\"2\", \"soonest\"", "{1=2}");
                Views(engine, "\"all\", \"az\"", "{1=2, 2=6, 3=4, 4=1, 5=5, 6=3}");
                Views(engine, "\"all\", \"justadded\"", "{1=3, 2=1, 3=2, 4=6, 5=5, 6=4}");
                Views(engine, "\"all\", \"thisweekend\"", "{1=1, 2=6}");
                Views(engine, "\"all\", \"nextweek\"", "{1=1, 2=6}");

                engine.Run("call kernel.ticketsvcs_addexcludedproduction 201");
                Assert.Contains("returned {1=201}", engine.Run("call kernel.ticketsvcs_getexcludedproductions"));
                // Excluding production 201 removes event 2, and event 4 still lands on the fourth
                // row.
                Views(engine, "\"all\", \"soonest\"", "{1=1, 2=3, 3=5, 4=4, 5=6}");
            }
        }

        [Fact]
        public void TablesAndImagesHoldOnlyWhatTheKioskSells()
        {
            using (var engine = new TicketEngine())
            {
                Assert.Contains("\"venue_name\"=\"Annex Hall\"", engine.Run("call kernel.ticketsvcs_gettabledata \"Venues\""));
                Assert.Contains("\"category_name\"=\"Movies\"", engine.Run("call kernel.ticketsvcs_gettabledata \"Categories\""));
                Assert.Contains("\"PriceCodeName\"=\"Adult\", \"PriceCodeShortNote\"=\"\", \"ProductionId\"=601",
                    engine.Run("call kernel.ticketsvcs_gettabledata \"ProductionPriceCodes\""));
                // An unknown table name returns nil.
                Assert.Contains("returned nil", engine.Run("call kernel.ticketsvcs_gettabledata \"Missing\""));

                Assert.Contains("returned \"e1.png\"", engine.Run("call kernel.ticketsvcs_getimagename 1, 1, 1"));
                Assert.Contains("returned \"e7.png\"", engine.Run("call kernel.ticketsvcs_getimagename 1, 1, 7"));
                // Index 9 has no image, so the result is nil.
                Assert.Contains("returned nil", engine.Run("call kernel.ticketsvcs_getimagename 1, 1, 9"));
                Assert.Contains("returned [137, 80, 78, 71,", engine.Run("call kernel.ticketsvcs_getimage \"e1.png\""));
                // A name that climbs out of the images folder returns nil instead of file
                // contents.
                Assert.Contains("returned nil", engine.Run("call kernel.ticketsvcs_getimage \"../tickets-profile.data\""));
            }
        }

        [Fact]
        public void StagedImagesInFoldersAreCached()
        {
            using (var engine = new TicketEngine())
            {
                // Staging happens while deactivated, so the refresh at activation picks up the
                // changed zip.
                engine.Run("deactivate");
                engine.StageCatalogue();
                using (var zip = new ZipFile(Path.Combine(engine.DataFolder, "staged_tickets-images.zip")))
                {
                    zip.BeginUpdate();
                    // Adds a posters folder entry and a file inside it to the staged image zip.
                    zip.AddDirectory("posters");
                    zip.Add(Path.Combine(TicketEngine.Root, "Brarito.TicketServices/data/images/e1.png"), "posters/e1.png");
                    zip.CommitUpdate();
                }
                engine.Run("activate");
                engine.Run("sleep 3000");
                // The folder structure in the zip is kept when the images are unpacked.
                Assert.True(File.Exists(Path.Combine(engine.DataFolder, "tickets-images", "posters", "e1.png")));
            }
        }

        [Fact]
        public void QueryRowsWithoutAKeyAreSkipped()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ticket-catalogue-" + Guid.NewGuid().ToString("N"));
            // Runs the catalogue tool without --staged into a fresh folder, so it writes
            // tickets-profile.data directly.
            var tool = TicketEngine.Start(Path.Combine(TicketEngine.Root, "Brarito.TicketServices/tools/TicketCatalogue/bin/Debug/TicketCatalogue.exe"), folder);
            Assert.True(tool.WaitForExit(60000));
            using (var cache = new DatabaseCache(Path.Combine(folder, "tickets-profile.data")))
            {
                Assert.True(cache.Open());
                // The union adds a row whose Key is null. Only the two keyed rows come back.
                var events = cache.GetSqlData("Events", "select [Key], event_id from Events where event_id < 3 union all select null, 3");
                Assert.Equal(new[] { "1", "2" }, events.Data.Keys);
            }
            Directory.Delete(folder, true);
        }

        private static void Views(TicketEngine engine, string filterAndSort, string events)
        {
            // The refresh must succeed before the browse list is read.
            Assert.Contains("returned true", engine.Run("call kernel.ticketsvcs_refreshviews " + filterAndSort));
            Assert.Contains("returned " + events, engine.Run("call kernel.ticketsvcs_getbrowseevents"));
        }
    }
}
