/*
 * Exercises push, validate and the connection test against a loopback port that was bound and
 * released, so each connection fails within the 3 second timeout. The constructor and Dispose set
 * and clear the static database and connection string around every test, and procedurePair builds
 * a file-side procedure, optionally with a differing server version, as the common input.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The tests share the static Settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nsLocal
{
    /// <summary>
    /// Push to Database, Validate on Server and the connection check, against a loopback port on
    /// which nothing listens.
    /// </summary>
    public class ServerTests : IDisposable
    {
        public ServerTests()
        {
            // Port 0 lets the OS pick a free port; once the listener stops, nothing listens on it
            // and connections are refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Settings.database = "Sales";
            Settings.connectionString = "Data Source=tcp:" + IPAddress.Loopback + "," + port + ";Initial Catalog=Sales;user=u;password=p;Connect Timeout=3;";
        }

        public void Dispose()
        {
            Settings.database = "";
            Settings.connectionString = "";
        }

        private static SpPair procedurePair(bool onServer)
        {
            string text = "CREATE PROCEDURE [dbo].[X]\r\nAS SELECT 1";
            SpPair pair = new SpPair();
            pair.fileSp = SP.fromFile("x.sql", DateTime.Now, ref text);
            // The server text ends in SELECT 0 and the file text in SELECT 1, so the two sides
            // differ.
            if (onServer) pair.serverSp = new SP("dbo", "X", "PROCEDURE", DateTime.Now, "CREATE PROCEDURE [dbo].[X]\r\nAS SELECT 0");
            pair.updateStatus();
            return pair;
        }

        [Fact]
        public void pushFile2ServerSkipsTablesAndServerOnlyObjects()
        {
            string text = "CREATE TABLE [dbo].[T] (\r\n[Id] int NOT NULL\r\n)";
            SpPair pair = new SpPair();
            pair.fileSp = SP.fromFile("t.sql", DateTime.Now, ref text);
            pair.updateStatus();

            new SpSync().pushFile2Server(pair);

            // A table from file is refused before any connection, so IsValid stays 0 with a
            // message instead of becoming -1.
            Assert.Equal("Table upload not supported", pair.Message);
            Assert.Equal(0, pair.IsValid);

            pair = procedurePair(true);
            // With only a server side left there is nothing to push, and IsValid stays 0.
            pair.fileSp = null;
            pair.updateStatus();
            new SpSync().pushFile2Server(pair);
            Assert.Equal(0, pair.IsValid);
        }

        [Fact]
        public void serverStepsReportFailuresThatAreNotSqlErrors()
        {
            // An empty connection string fails before any SQL is sent; push and validate must
            // still report -1 with a message rather than throw.
            Settings.connectionString = "";
            SpPair pair = procedurePair(true);
            new SpSync().pushFile2Server(pair);
            Assert.Equal(-1, pair.IsValid);
            Assert.NotEqual("", pair.Message);

            pair = procedurePair(false);
            new SpSync().validateOnServer(pair);
            Assert.Equal(-1, pair.IsValid);
            Assert.NotEqual("", pair.Message);
        }

        [Fact]
        public void pushFile2ServerReportsUnreachableServer()
        {
            SpPair pair = procedurePair(true);

            new SpSync().pushFile2Server(pair);

            Assert.Equal(-1, pair.IsValid);
            // A refused connection is reported in the same [line: form as a SQL error.
            Assert.StartsWith("[line:", pair.Message);
        }

        [Fact]
        public void getPushScriptAltersWhatIsOnServer()
        {
            SpSync spSync = new SpSync();

            string script = spSync.getPushScript(procedurePair(true));
            // Because the object exists on the server, the file's CREATE becomes ALTER, preceded
            // by SET ANSI_NULLS ON, SET QUOTED_IDENTIFIER ON and GO.
            Assert.Equal("SET ANSI_NULLS ON\r\nSET QUOTED_IDENTIFIER ON\r\nGO\r\nALTER PROCEDURE [dbo].[X]\r\nAS SELECT 1\r\nGO\r\n", script);

            script = spSync.getPushScript(procedurePair(false));
            // Without a server side the file's CREATE is kept.
            Assert.Contains("\r\nCREATE PROCEDURE [dbo].[X]", script);
        }

        [Fact]
        public void validateOnServerReportsUnreachableServer()
        {
            SpPair pair = procedurePair(true);

            new SpSync().validateOnServer(pair);

            Assert.Equal(-1, pair.IsValid);
            Assert.StartsWith("[line:", pair.Message);
        }

        [Fact]
        public void testConnectionReturnsErrorText()
        {
            // The unreachable port makes the check fail, and the failure comes back as non-empty
            // error text.
            Assert.False(string.IsNullOrEmpty(Settings.testConnection()));
        }
    }
}
