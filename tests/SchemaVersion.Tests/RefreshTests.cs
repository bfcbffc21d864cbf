/*
 * Tests how SP.fromFile parses script text into type, schema and name, that activity monitoring
 * can start when some type folders are missing, and how SpPair.updateStatus labels a pair from its
 * server and file sides. The status theory builds its SPs with the local helper sp, which splits
 * schema.name and adds a day count to a fixed base date.
 */
using System;
using System.IO;
using Xunit;

namespace nsLocal
{
    /// <summary>
    /// Actions > Refresh: how a script file is read into an SP, and how a pair's status is decided.
    /// </summary>
    public class RefreshTests
    {
        [Fact]
        public void fromFileReadsTypeSchemaAndBracketFreeName()
        {
            // The header comment before CREATE does not stop the type from being found, brackets
            // are stripped from schema and name, and the parameter after the name is not part of
            // the name.
            string txt = "-- header\r\nCREATE PROCEDURE [dbo].[X] @id int\r\nAS SELECT 1";
            SP sp = SP.fromFile("x.sql", DateTime.MinValue, ref txt);
            Assert.Equal("PROCEDURE", sp.type);
            Assert.Equal("dbo", sp.schema);
            Assert.Equal("X", sp.name);
            Assert.Equal("dbo.X", sp.fullName);

            // Lower-case keywords still match and the type comes back upper-cased; with no schema,
            // schema is empty and fullName is the bare name, without the column list.
            txt = "create view V(a) as select 1";
            sp = SP.fromFile("v.sql", DateTime.MinValue, ref txt);
            Assert.Equal("VIEW", sp.type);
            Assert.Equal("", sp.schema);
            Assert.Equal("V", sp.name);
            Assert.Equal("V", sp.fullName);

            // Text with no CREATE statement gives UNDEFINED for both type and fullName.
            txt = "SELECT 1";
            sp = SP.fromFile("n.sql", DateTime.MinValue, ref txt);
            Assert.Equal("UNDEFINED", sp.type);
            Assert.Equal("UNDEFINED", sp.fullName);
        }

        [Fact]
        public void startActivityMonitoringSkipsMissingFolders()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Only the views folder exists, so the other type folders are missing; the test passes
            // if starting the monitor throws nothing.
            Directory.CreateDirectory(Path.Combine(dir, "views"));
            SpSync spSync = new SpSync();
            try
            {
                Settings.projectDir = dir + Path.DirectorySeparatorChar;
                spSync.startActivityMonitoring();
            }
            finally
            {
                // Monitoring is stopped before the folder it watches is deleted.
                spSync.abortAcitivityMonitoring();
                Settings.projectDir = "";
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Each row gives server name, type, text and day offset, then the same for the file, then
        /// the expected status. In row two the texts differ and the server is one day newer, so New
        /// on Server; row three has equal dates, which gives New in File.
        /// </summary>
        [Theory]
        [InlineData("dbo.X", "PROCEDURE", "a", 0, "dbo.X", "PROCEDURE", "a", 0, "Not Changed")]
        [InlineData("dbo.X", "PROCEDURE", "a", 1, "dbo.X", "PROCEDURE", "b", 0, "New on Server")]
        [InlineData("dbo.X", "PROCEDURE", "a", 0, "dbo.X", "PROCEDURE", "b", 0, "New in File")]
        [InlineData("dbo.X", "PROCEDURE", "a", 0, "dbo.Y", "PROCEDURE", "a", 0, "Name Change!")]
        [InlineData("dbo.X", "PROCEDURE", "a", 0, "dbo.X", "VIEW", "a", 0, "Type Change!")]
        [InlineData(null, null, null, 0, "dbo.X", "VIEW", "a", 0, "File Only")]
        [InlineData("dbo.X", "VIEW", "a", 0, null, null, null, 0, "Server Only")]
        public void updateStatusComparesServerAndFile(string serverName, string serverType, string serverText, int serverDays,
            string fileName, string fileType, string fileText, int fileDays, string status)
        {
            SpPair pair = new SpPair();
            if (serverName != null) pair.serverSp = sp(serverName, serverType, serverText, serverDays);
            if (fileName != null) pair.fileSp = sp(fileName, fileType, fileText, fileDays);
            pair.updateStatus();
            Assert.Equal(status, pair.Status);
            // Statuses ending in ! mark a name or type mismatch, so FullName and Type are checked
            // only for the other rows, where Type comes from the server side if it is set, else
            // from the file side.
            if (!status.EndsWith("!"))
            {
                Assert.Equal("dbo.X", pair.FullName);
                Assert.Equal((pair.serverSp ?? pair.fileSp).type, pair.Type);
            }
        }

        private static SP sp(string fullName, string type, string text, int days)
        {
            string[] parts = fullName.Split('.');
            // Every date is the same base plus the offset, so rows differ only by their offsets;
            // fullName must contain a dot or parts[1] does not exist.
            return new SP(parts[0], parts[1], type, new DateTime(2020, 1, 1).AddDays(days), text);
        }
    }
}
