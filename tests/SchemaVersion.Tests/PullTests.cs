/*
 * Checks that pulling a server-side procedure writes its text unchanged into the project's
 * procedures folder as schema.name.sql, and that the pair then reads as unchanged. Each run uses a
 * fresh temp folder as the project directory and clears the shared static setting afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace nsLocal
{
    /// <summary>
    /// Actions > Pull from Database.
    /// </summary>
    public class PullTests
    {
        [Fact]
        public void poolServer2FileWritesServerTextToTypeFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "procedures"));
            try
            {
                Settings.projectDir = dir + Path.DirectorySeparatorChar;
                string text = "CREATE PROCEDURE [dbo].[GetOrders]\r\nAS SELECT 1\r\n";
                SpPair pair = new SpPair();
                pair.serverSp = new SP("dbo", "GetOrders", "PROCEDURE", DateTime.Now, text);
                pair.updateStatus();

                // Only serverSp is set before the pull, so the Not Changed status afterwards shows
                // that the pull also filled in a matching file side.
                new SpSync().poolServer2File(pair);

                Assert.Equal(text, File.ReadAllText(Path.Combine(dir, "procedures", "dbo.GetOrders.sql")));
                Assert.Equal("Not Changed", pair.Status);
            }
            finally
            {
                Settings.projectDir = "";
                Directory.Delete(dir, true);
            }
        }
    }
}
