/*
 * Checks the drop-and-create script that getDropCreateScript builds from a pair's server text, for
 * a procedure and for a table.
 */
using System;
using Xunit;

namespace nsLocal
{
    /// <summary>
    /// Actions > Script to Clipboard.
    /// </summary>
    public class ScriptTests
    {
        [Fact]
        public void getDropCreateScriptDropsProceduresButNotTables()
        {
            SpSync spSync = new SpSync();
            SpPair pair = new SpPair();
            pair.serverSp = new SP("dbo", "X", "PROCEDURE", DateTime.Now, "CREATE PROCEDURE [dbo].[X]\r\nAS SELECT 1\r\n");
            // For a procedure the script is an IF EXISTS lookup in sys.schemas and sys.objects, a
            // DROP, GO, then the server text and GO; the text's own trailing line break is not
            // doubled.
            Assert.Equal("IF EXISTS (SELECT * FROM sys.schemas s join sys.objects o on o.schema_id=s.schema_id where s.name='dbo' and o.name='X') DROP PROCEDURE dbo.X;\r\nGO\r\n"
                + "CREATE PROCEDURE [dbo].[X]\r\nAS SELECT 1\r\nGO\r\n", spSync.getDropCreateScript(pair));

            pair = new SpPair();
            pair.serverSp = new SP("dbo", "T", "TABLE", DateTime.Now, "CREATE TABLE [dbo].[T] (\r\n[Id] int NOT NULL\r\n)");
            string script = spSync.getDropCreateScript(pair);
            // For a table the whole DROP line is commented out with a leading --, and a line break
            // is added before GO because this text has none.
            Assert.StartsWith("--IF EXISTS (", script);
            Assert.EndsWith(") DROP TABLE dbo.T;\r\nGO\r\nCREATE TABLE [dbo].[T] (\r\n[Id] int NOT NULL\r\n)\r\nGO\r\n", script);
        }
    }
}
