/*
 * Writes a small schema script to a temp file, sorts it with SpSync.sortFile and compares the
 * output it writes beside the input, whose path has .sql replaced by .sorted.sql.
 */
using System;
using System.IO;
using Xunit;

namespace nsLocal
{
    /// <summary>
    /// Actions > Sort Schema File.
    /// </summary>
    public class SortFileTests
    {
        [Fact]
        public void sortFileOrdersByTypeThenName()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sql");
            string sorted = file.Replace(".sql", ".sorted.sql");
            // The input has a USE preamble, then blocks that each start with an Object header and
            // end with GO, in the order table B, procedure P, table A.
            File.WriteAllText(file,
                "USE [Sales]\r\nGO\r\n"
                + "/****** Object:  Table [dbo].[B]    Script Date: 01/02/2014 10:00:00 ******/\r\nCREATE TABLE [dbo].[B] ([Id] int)\r\nGO\r\n"
                + "/****** Object:  StoredProcedure [dbo].[P]    Script Date: 01/02/2014 10:00:00 ******/\r\nCREATE PROCEDURE [dbo].[P] AS SELECT 1\r\nGO\r\n"
                + "/****** Object:  Table [dbo].[A]    Script Date: 01/02/2014 10:00:00 ******/\r\nCREATE TABLE [dbo].[A] ([Id] int)\r\nGO\r\n");
            try
            {
                new SpSync().sortFile(file);

                // The USE preamble stays first, StoredProcedure comes before Table, A comes before
                // B, and the Script Date part of each header is removed while the rest of the
                // header is kept.
                Assert.Equal("USE [Sales]\r\nGO\r\n"
                    + "/****** Object:  StoredProcedure [dbo].[P]    ******/\r\nCREATE PROCEDURE [dbo].[P] AS SELECT 1\r\nGO\r\n"
                    + "/****** Object:  Table [dbo].[A]    ******/\r\nCREATE TABLE [dbo].[A] ([Id] int)\r\nGO\r\n"
                    + "/****** Object:  Table [dbo].[B]    ******/\r\nCREATE TABLE [dbo].[B] ([Id] int)\r\nGO\r\n",
                    File.ReadAllText(sorted));
            }
            finally
            {
                // Both the input and the sorted output are deleted even when the comparison fails.
                File.Delete(file);
                File.Delete(sorted);
            }
        }
    }
}
