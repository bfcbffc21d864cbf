/*
 * Loads database objects (procedures, functions, triggers, views and table scripts) from a SQL
 * Server database and from .sql files in five per-type subfolders of the project directory, and
 * pairs them by schema-qualified name in the shared dictionary. compareSPs clears that dictionary,
 * fills it first from the server and then from the files, lets each pair compute its status, and
 * restarts the folder watchers. While the program runs, the watcher handlers keep updating the
 * dictionary from pool threads under a lock on it. The remaining public methods act on one pair:
 * build scripts, push file text to the server, validate on the server, write server text back to a
 * file, or open an editor or diff tool. sortFile separately splits a generated script into object
 * blocks and writes them out sorted.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Text.RegularExpressions;
namespace nsLocal
{
    /// <summary>
    /// core class to implement synchronization between files and server
    /// </summary>
    class SpSync
    {
        /// <summary>
        /// This dictionary stores all objects in the server and in the folder. 
        /// 
        /// Key: object name with schema
        /// Value: the pair containing sources; 
        ///     if object is on server, the pair.serverSp has the referece
        ///     if object is in file, pair.fileSp has the reference
        ///     if object is the same, both are referenced and the same text is in both
        /// </summary>
        public Dictionary<string, SpPair> dic = new Dictionary<string, SpPair>();

        /// <summary>
        /// Watchers created by startActivityMonitoring, kept so that abortAcitivityMonitoring can
        /// switch off and dispose every one of them.
        /// </summary>
        List<FileSystemWatcher> watchList = new List<FileSystemWatcher>();
        /// <summary>
        /// Write time of the file this class last wrote or read. Watcher events for a file whose
        /// write time equals it are skipped, so a file written by poolServer2File is not read back
        /// as an outside change.
        /// </summary>
        DateTime lastChangeTime;

        /// <summary>
        /// generate a push-script for publishing
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        public string getPushScript(SpPair pair)
        {
            // The file text is the base; the server text is not used here.
            string script = pair.fileSp.text;
            if (pair.serverSp != null)
            {
                // The swap only turns CREATE into ALTER when the object already exists on the
                // server. Replace is case-sensitive and hits every occurrence: with type
                // "PROCEDURE", "CREATE PROCEDURE" becomes "ALTER PROCEDURE", but "create
                // procedure" stays as it is.
                script = script.Replace("CREATE " + pair.type, "ALTER " + pair.type);
            }
            string lastPart = "\r\nGO\r\n";
            // GO must stand on its own line: text ending "...END" gets "\r\nGO\r\n", while text
            // ending "...END\r\n" gets only "GO\r\n".
            if (script.EndsWith("\r\n")) lastPart = "GO\r\n";

            script = "SET ANSI_NULLS ON\r\nSET QUOTED_IDENTIFIER ON\r\nGO\r\n" + script + lastPart;
            return script;
        }

        /// <summary>
        /// generate a push-script for publishing, it contains a drop statement if the object exists in the server
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        public string getDropCreateScript(SpPair pair)
        {
            // The file text is preferred, with the server text as fallback; an empty string is
            // returned when the pair has neither.
            SP sp = pair.fileSp;
            if (sp == null) sp = pair.serverSp;
            if (sp == null) return "";

            string script = sp.text;
            string lastPart = "\r\nGO\r\n";
            if (script.EndsWith("\r\n")) lastPart = "GO\r\n";
            // For tables the whole existence-and-drop line is prefixed with "--", so the script
            // only creates the table and never drops it.
            string useComment = sp.type == "TABLE" ? "--" : "";
            // The existence test joins sys.schemas and sys.objects on schema and object name. The
            // GO after the DROP ends that batch, because CREATE for a procedure, function, trigger
            // or view has to be the first statement of its batch.
            script = useComment + "IF EXISTS (SELECT * FROM sys.schemas s join sys.objects o on o.schema_id=s.schema_id where s.name='" + sp.schema + "' and o.name='" + sp.name + "') DROP " + sp.type + " " + sp.fullName + ";\r\nGO\r\n" + script + lastPart;
            return script;
        }

        /// <summary>
        /// Try to create or update a single SP on the server. 
        /// Result is stored in the pair class as text and IsValid
        /// </summary>
        /// <param name="pair"></param>
        public void pushFile2Server(SpPair pair)
        {
            // Tables are never pushed: only the message is set, and IsValid keeps its previous
            // value.
            if (pair.type == "TABLE")
            {
                pair.Message = "Table upload not supported";
                return;
            }
            if (pair.fileSp == null) return;
            string script = pair.fileSp.text;
            if (pair.serverSp != null)
            {
                // Same CREATE-to-ALTER swap as in getPushScript, chosen by whether a server object
                // exists.
                script = script.Replace("CREATE " + pair.type, "ALTER " + pair.type);
            }
            SqlConnection Connection = new SqlConnection();
            Connection.ConnectionString = Settings.connectionString;
            // 1 means success and the catch sets -1. Both values and the message reach the pair
            // only after the connection block, so an earlier error message is replaced by an empty
            // one on success.
            int isValid = 1;
            string message = "";
            using (Connection)
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand();
                    Connection.Open();
                    myCommand.CommandType = CommandType.Text;
                    myCommand.Connection = Connection;

                    // Closing brackets in the database name are doubled so the name stays inside
                    // the [ ] quoting; for example, My]Db becomes USE [My]]Db]. A null database
                    // gives USE [].
                    string database = Settings.database == null ? null : Settings.database.Replace("]", "]]");
                    myCommand.CommandText = "USE [" + database + "]";
                    myCommand.ExecuteNonQuery();

                    // The two SET options run as their own batches before the script, because SQL
                    // Server stores their values with a module when it is created.
                    myCommand.CommandText = "SET ANSI_NULLS ON";
                    myCommand.ExecuteNonQuery();
                    myCommand.CommandText = "SET QUOTED_IDENTIFIER ON";
                    myCommand.ExecuteNonQuery();
                    // The file text is sent as one batch, so a GO separator inside it makes the
                    // call fail and lands in the catch.
                    myCommand.CommandText = script;
                    myCommand.ExecuteNonQuery();

                    // The object is read back on the same open connection, so serverSp holds the
                    // text the server now stores and the status compares against it.
                    reLoadServer(pair, Connection);
                    pair.updateStatus();
                }
                catch (Exception e)
                {
                    // A failure that is not a SqlException shows its own message.
                    if (!(e is SqlException)) message = e.Message;
                    else foreach (SqlError err in ((SqlException)e).Errors)
                    {
                        // Each SqlError adds "[line:N]text; ", for example "[line:5]Invalid column
                        // name 'x'.; ". N counts lines within the batch that was sent.
                        message += String.Concat("[line:", err.LineNumber, "]", err.Message, "; ");
                    }
                    isValid = -1;
                }
                finally
                {
                    if (Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                }
            }
            pair.Message = message;
            pair.IsValid = isValid;
        }

        /// <summary>
        /// check if the SP is executable on the server by calling sp_refreshsqlmodule.
        /// Result is stored in the pair class as text and IsValid
        /// </summary>
        /// <param name="pair"></param>
        public void validateOnServer(SpPair pair)
        {
            // sp_refreshsqlmodule rebinds the module's metadata on the server and raises errors
            // when referenced objects no longer fit. The result is stored in the same 1 / -1 and
            // message form as pushFile2Server.
            SqlConnection Connection = new SqlConnection();
            Connection.ConnectionString = Settings.connectionString;
            string message = "";
            int isValid = 1;
            using (Connection)
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand();
                    myCommand.CommandText = "sp_refreshsqlmodule";
                    myCommand.CommandType = CommandType.StoredProcedure;
                    // pair.serverSp must be non-null here; an object that exists only in a file
                    // cannot be validated.
                    myCommand.Parameters.AddWithValue("@name", pair.serverSp.fullName);
                    myCommand.Connection = Connection;
                    Connection.Open();
                    myCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (!(e is SqlException)) message = e.Message;
                    else foreach (SqlError err in ((SqlException)e).Errors)
                    {
                        message += String.Concat("[line:", err.LineNumber, "]", err.Message, "; ");
                    }
                    isValid = -1;
                }
                finally
                {
                    if (Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                }
            }
            pair.Message = message;
            pair.IsValid = isValid;
        }

        /// <summary>
        /// Update the source file with the text from server: when the server is "right"
        /// </summary>
        /// <param name="pair"></param>
        public void poolServer2File(SpPair pair)
        {
            SP serverSp = pair.serverSp;
            SP fileSp = pair.fileSp;
            // Nothing is written for an object that exists only in a file.
            if (serverSp == null) return;
            // defined by folder setting
            string fileName = null;
            if (fileSp == null)
            {
                // A new file goes into the folder for its type, built from the lowercased type
                // plus "s". For example, type PROCEDURE goes to projectDir + "procedures\" +
                // fullName + ".sql", which is one of the folders loadFileSPs reads. projectDir is
                // joined without a separator, so it has to end with a backslash.
                fileName = Settings.projectDir + serverSp.type.ToLower() + "s\\" + serverSp.fullName + ".sql";
            }
            else
            {
                fileName = fileSp.fileName;
            }
            File.WriteAllText(fileName, serverSp.text);
            // Records the write time so the watcher event caused by this write is ignored.
            lastChangeTime = File.GetLastWriteTime(fileName);
            // reload the separate data which would otheriwse set back the servers text
            pair.fileSp = SP.fromFile(fileName, DateTime.Now, ref serverSp.text);
            pair.updateStatus();
        }

        void loadFileSPs()
        {
            // Only these five subfolders are read. Their names match the paths poolServer2File
            // builds from the type.
            string projectDir = Settings.projectDir;
            loadFileSPs(projectDir + "procedures\\");
            loadFileSPs(projectDir + "functions\\");
            loadFileSPs(projectDir + "triggers\\");
            loadFileSPs(projectDir + "views\\");
            loadFileSPs(projectDir + "tables\\");
        }

        /// <summary>
        /// show a diff / merge in determined editors, in differences show only the file
        /// </summary>
        /// <param name="pair"></param>
        public void externalCompare(SpPair pair)
        {
            // Needs a file to open or compare.
            if (pair.fileSp == null) return;
            string file = pair.fileSp.fileName;
            string arguments;
            // When file and server agree, or only the file exists, the file simply opens in the
            // text editor.
            if (pair.status == "Not Changed" || pair.status == "File Only")
            {
                arguments = "\"" + file + "\"";
                Process.Start(Settings.textEditorPath, arguments);
            }
            else
            {
                // use diff
                string tmpF = "SchemaVersion_tmp.sql";
                // The server text goes to a fixed file name relative to the current working
                // directory, overwritten on each compare. This branch needs serverSp to be
                // non-null.
                File.WriteAllText(tmpF, pair.serverSp.text);

                // The file is the left pane, titled "In File", and the temporary server copy is
                // the right pane, titled "On Server". The switches go unchanged to the program at
                // Settings.fileDiffPath.
                arguments = "/e /x /u /wr /maximize /dl \"In File\" /dr \"On Server\" \"" + file + "\" \"" + tmpF + "\"";
                Process.Start(Settings.fileDiffPath, arguments);
            }
        }

        /// <summary>
        /// stop monitoring change on SP related folders
        /// </summary>
        public void abortAcitivityMonitoring()
        {
            foreach (FileSystemWatcher f in watchList)
            {
                // Events are switched off before disposal so that no handler runs on a watcher
                // that is being disposed.
                f.EnableRaisingEvents = false;
                f.Dispose();
            }
            // Emptied so that the next start does not dispose these watchers a second time.
            watchList.Clear();
        }

        /// <summary>
        /// Start monitoring change on SP related folders. When Schema Version is running. This helps
        /// to keep the differences refreshed.
        /// </summary>
        public void startActivityMonitoring()
        {
            // Watches the same five subfolders that loadFileSPs reads.
            string projectDir = Settings.projectDir;
            startActivityMonitoring(projectDir + "procedures\\");
            startActivityMonitoring(projectDir + "functions\\");
            startActivityMonitoring(projectDir + "triggers\\");
            startActivityMonitoring(projectDir + "views\\");
            startActivityMonitoring(projectDir + "tables\\");
        }

        public void startActivityMonitoring(string sPath)
        {
            FileSystemWatcher watchFolder = new FileSystemWatcher();
            // The watcher is listed before its Path is set, so the catch below also disposes it.
            watchList.Add(watchFolder);
            watchFolder.IncludeSubdirectories = false;
            watchFolder.Filter = "*.sql";
            // Only .sql files directly in the folder are watched; creating, deleting or renaming a
            // file and writing to it raise events.
            watchFolder.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            watchFolder.Changed += new FileSystemEventHandler(eventRaised);
            watchFolder.Created += new FileSystemEventHandler(eventRaised);
            watchFolder.Deleted += new FileSystemEventHandler(eventRaised);
            watchFolder.Renamed += new RenamedEventHandler(OnFileRenamed);
            try
            {
                watchFolder.Path = sPath;
                watchFolder.EnableRaisingEvents = true;
            }
            catch (ArgumentException)
            {
                // Setting Path to a folder that does not exist throws ArgumentException, and then
                // every watcher started so far is stopped. Because the folders are started in
                // order, a missing folder stops the earlier ones, and the later folders still
                // start afterwards.
                abortAcitivityMonitoring();
            }
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // The new name must still be a .sql file that exists; renames to other extensions are
            // ignored. Watcher events come on pool threads, so dic is locked, as the window does
            // while it reads it.
            lock (dic)
            if (e.FullPath.EndsWith(".sql") && File.Exists(e.FullPath))
            {
                DateTime writeTime = File.GetLastWriteTime(e.FullPath);
                // Skips the file this class itself wrote or last read.
                if (writeTime != lastChangeTime)
                {
                    string text = null;
                    try
                    {
                        using (StreamReader sr = new StreamReader(e.FullPath))
                        {
                            // Read the stream to a string.
                            text = sr.ReadToEnd();
                        }
                        // The marker only moves after the file has been read successfully.
                        lastChangeTime = writeTime;
                        SP sp = SP.fromFile(e.FullPath, File.GetLastWriteTime(e.FullPath), ref text);
                        SpPair pair;
                        if (dic.ContainsKey(sp.fullName))
                        {
                            pair = dic[sp.fullName];
                            // If the object is already paired with another file that still exists,
                            // the renamed file is a second file for the same object, and the pair
                            // keeps its current file.
                            if (pair.fileSp != null && pair.fileSp.fileName != e.FullPath && File.Exists(pair.fileSp.fileName))
                            {
                                // the existing other file of the same SP must have been 
                                // renamed by the OnFileRenamed method 
                                // --> do nothing
                                return;
                            }
                        }
                        else
                        {
                            pair = new SpPair();
                            dic.Add(sp.fullName, pair);
                        }
                        pair.fileSp = sp;
                        pair.updateStatus();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a watcher thread for created, changed and deleted .sql files in the watched
        /// folders. Any read or parse failure is swallowed, and the dictionary is left as it was.
        /// </summary>
        private void eventRaised(object sender, FileSystemEventArgs e)
        {
            lock (dic)
            switch (e.ChangeType)
            {
                // Deletions leave the dictionary alone, so the pair keeps its fileSp until
                // compareSPs rebuilds everything.
                case WatcherChangeTypes.Deleted:
                    break;
                case WatcherChangeTypes.Created:
                case WatcherChangeTypes.Changed:
                    if (File.Exists(e.FullPath))
                    {
                        DateTime writeTime = File.GetLastWriteTime(e.FullPath);
                        // Same write-time check as in OnFileRenamed. Events that repeat for a
                        // single write carry the same time and are read only once.
                        if (writeTime != lastChangeTime)
                        {
                            string text = null;
                            try
                            {
                                using (StreamReader sr = new StreamReader(e.FullPath))
                                {
                                    // Read the stream to a string.
                                    text = sr.ReadToEnd();
                                }
                                lastChangeTime = writeTime;
                                SP sp = SP.fromFile(e.FullPath, File.GetLastWriteTime(e.FullPath), ref text);
                                SpPair pair;
                                if (dic.ContainsKey(sp.fullName))
                                {
                                    if (e.ChangeType == WatcherChangeTypes.Created)
                                    {
                                        // rename creates two events: Create + Change
                                        // do not process the Create event
                                        break;
                                    }
                                    pair = dic[sp.fullName];
                                }
                                else
                                {
                                    // A file for an object not yet known gets a new pair with only
                                    // fileSp set.
                                    pair = new SpPair();
                                    dic.Add(sp.fullName, pair);
                                }
                                pair.fileSp = sp;
                                pair.updateStatus();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the pair's file again and replaces fileSp with a fresh parse that carries the
        /// file's current write time.
        /// </summary>
        private void reLoadFile(SpPair pair)
        {
            SP currentSP = pair.fileSp == null ? pair.serverSp : pair.fileSp;

            // update the separate text-pieces of the file text
            string text = null;
            using (StreamReader sr = new StreamReader(pair.fileSp.fileName))
            {
                // Read the stream to a string.
                text = sr.ReadToEnd();
            }
            pair.fileSp = SP.fromFile(currentSP.fileName, File.GetLastWriteTime(currentSP.fileName), ref text);
        }

        private void loadFileSPs(string dir)
        {
            // A missing folder is skipped without error.
            if (!Directory.Exists(dir)) return;
            SpPair pair = null;
            SP newSp = null;
            string text = null;
            foreach (string fileName in Directory.EnumerateFiles(dir, "*.sql"))
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    // Read the stream to a string.
                    text = sr.ReadToEnd();
                }
                newSp = SP.fromFile(fileName, File.GetLastWriteTime(fileName), ref text);
                // Server objects are loaded first, so a file whose fullName matches a server
                // object joins that pair. When two files share a name, the one enumerated later
                // replaces the earlier one.
                if (dic.ContainsKey(newSp.fullName))
                {
                    dic[newSp.fullName].fileSp = newSp;
                }
                else
                {
                    pair = new SpPair();
                    pair.fileSp = newSp;
                    dic.Add(newSp.fullName, pair);
                }
            }
        }

        private void reLoadServer(SpPair pair, SqlConnection Connection)
        {
            // reload the server sql again - for the given pair - in case it waqs uploaded
            SqlCommand myCommand = new SqlCommand();
            // Uses the server object's schema and name, or the file's for an object that was just
            // created on the server.
            SP sp = pair.serverSp == null ? pair.fileSp : pair.serverSp;
            // Narrows the general object query to one schema and name, passed as parameters.
            myCommand.CommandText = SP.query + " and s.name=@spSchema and t.name=@spName";
            myCommand.Parameters.AddWithValue("@spSchema", sp.schema ?? "");
            myCommand.Parameters.AddWithValue("@spName", sp.name ?? "");
            myCommand.CommandType = CommandType.Text;
            myCommand.Connection = Connection;
            SqlDataReader rdr = myCommand.ExecuteReader();
            if (rdr.Read())
            {
                // A row with null column 4 leaves serverSp as it was, the same rule loadServerSPs
                // uses to skip rows.
                if (rdr[4] != DBNull.Value)
                {
                    pair.serverSp = SP.fromReader(rdr);
                }
            }
        }

        /// <summary>
        /// connects to the database and loads all SPs: procs, funcs, triggers, table-columns and stores them in the dictionary.
        /// tables are scripted separately.
        /// </summary>
        void loadServerSPs()
        {
            SqlConnection Connection = new SqlConnection(Settings.connectionString);

            // Tables are collected first and scripted after the main reader has been closed.
            List<tbl> tblLst = new List<tbl>();

            try
            {
                using (Connection)
                {
                    SqlCommand myCommand = new SqlCommand();
                    myCommand.CommandText = SP.query;
                    myCommand.CommandType = CommandType.Text;
                    myCommand.Connection = Connection;
                    Connection.Open();

                    SqlDataReader rdr = myCommand.ExecuteReader();
                    SpPair pair = null;
                    SP sp = null;
                    while (rdr.Read())
                    {
                        // Column 0 is the schema, column 1 the name and column 3 the modification
                        // time; a TABLE row is still checked against column 4 below.
                        if (rdr[2].ToString() == "TABLE")
                        {
                            tblLst.Add(new tbl(rdr[0].ToString(), rdr[1].ToString(), (DateTime)rdr[3]));
                        }
                        // Rows whose column 4 is null get no pair.
                        if (rdr[4] == DBNull.Value) continue;

                        pair = new SpPair();
                        sp = SP.fromReader(rdr);
                        pair.serverSp = sp;
                        // A duplicate fullName makes Add throw. The outer catch then shows the
                        // message, loading stops, and the entries added so far stay.
                        dic.Add(sp.fullName, pair);
                    }
                    // The reader must be closed before scriptTables runs further commands, because
                    // a connection allows one open reader unless multiple active result sets are
                    // enabled.
                    rdr.Close();

                    scriptTables(Connection, tblLst);
                }
            }
            catch (Exception e)
            {
                // Any failure is shown to the user. compareSPs then continues with the files and
                // whatever server objects were loaded.
                MessageBox.Show(e.Message, "Error");
            }
            finally
            {
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Runs one command per table, reusing the same parameter, which is set to "schema.name"
        /// each time. Each reader is closed before the next execution.
        /// </summary>
        private void scriptTables(SqlConnection Connection, List<tbl> tblLst)
        {
            SqlCommand myCommand = new SqlCommand();
            myCommand.CommandText = SP.tblQuery;
            myCommand.CommandType = CommandType.Text;
            myCommand.Connection = Connection;
            myCommand.Parameters.Add("@TableName", SqlDbType.VarChar);

            SqlDataReader rdr;
            string s;
            SpPair pair;
            foreach (tbl t in tblLst)
            {
                myCommand.Parameters[0].Value = t.schema + "." + t.name;
                rdr = myCommand.ExecuteReader();
                // A table for which the script query returns no row gets no pair.
                if (rdr.Read())
                {
                    s = rdr[0].ToString();
                    pair = new SpPair();
                    // Table pairs are built from the collected schema, name and time, with the
                    // first column of the script query as their text.
                    pair.serverSp = new SP(t.schema, t.name, "TABLE", t.modTime, s);
                    dic.Add(pair.serverSp.fullName, pair);
                }
                rdr.Close();
            }
        }

        /// <summary>
        /// Holds a table's schema, name and modification time between the two queries.
        /// </summary>
        private class tbl
        {
            public string name, schema;
            public DateTime modTime;
            public tbl(string schema, string name, DateTime modTime)
            {
                this.name = name;
                this.schema = schema;
                this.modTime = modTime;
            }
        }

        /// <summary>
        /// performs the comparison of server-SPs and file-SPs and returns a collection of all sps to display
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SpPair> compareSPs()
        {
            // Each call rebuilds the dictionary from scratch, so pairs returned by an earlier call
            // are no longer in it.
            dic.Clear();

            // An empty projectDir skips all loading and leaves the watchers untouched; the empty
            // collection is returned.
            if (Settings.projectDir.Length > 0)
            {
                loadServerSPs();

                // The files must load after the server, so that they attach to the server pairs
                // that already exist.
                loadFileSPs();

                foreach (SpPair pair in dic.Values)
                {
                    pair.updateStatus();
                }

                abortAcitivityMonitoring();
                // Watchers restart only after loading, so their events update the new entries.
                startActivityMonitoring();
            }
            // Returns the dictionary's live value collection, so pairs added later by the watchers
            // show up in it as well.
            return dic.Values;
        }
        /// <summary>
        /// small helper to make scripting easier between CreateDB and push to server
        /// </summary>
        /// <param name="s"></param>
        /// <param name="pattern"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string replace(string s, string pattern, string value)
        {
            // A null pattern returns s unchanged; sortFile passes dbName, which stays null until a
            // Database header has been seen.
            if (pattern != null) return s.Replace(pattern, value);
            else return s;
        }
        /// <summary>
        /// small helper to make "if (Regx.IsMatch(...)){Regex.Match(...)...} more readable
        /// </summary>
        /// <param name="s"></param>
        /// <param name="pattern"></param>
        /// <param name="gr1"></param>
        /// <returns></returns>
        public bool matchRx(string s, string pattern, ref string gr1)
        {

            // Only the first match counts. gr1 receives group 1 and is left unchanged when nothing
            // matches.
            MatchCollection mc = Regex.Matches(s, pattern);
            if (mc.Count > 0)
            {
                GroupCollection gc = mc[0].Groups;
                gr1 = gc[1].Value;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// generate a new sorted script which is independet of the server. OBSOLETE
        /// </summary>
        /// <param name="fileName"></param>
        public void sortFile(string fileName)
        {
            string pattern = @"Object: +([^ ]+) +(.+\])";

            string oHead = @"/****** Object:  ";
            string propsOnly = @"EXEC sys.sp_addextendedproperty";

            string dbName = null;

            bool isProps = false;
            bool isText = false;
            List<ObjectScript> objLst = new List<ObjectScript>(100);
            // The first block collects any lines that come before the first object header.
            ObjectScript sc = new ObjectScript(); ;
            objLst.Add(sc);
            foreach (string s1 in File.ReadLines(fileName))
            {
                string s = s1;
                // 1. handle extended props
                if (s.StartsWith(propsOnly))
                {
                    // The sp_addextendedproperty line and all lines after it are dropped until the
                    // next object header or inline object starts a new block.
                    isProps = true;
                    continue;
                }
                // 2. handle normal objects
                if (s.StartsWith(oHead))
                {
                    isText = isProps = false;
                    sc = new ObjectScript();
                    objLst.Add(sc);

                    MatchCollection mc = Regex.Matches(s, pattern);
                    if (mc.Count > 0)
                    {
                        GroupCollection gc = mc[0].Groups;
                        sc.type = gc[1].Value;
                        sc.name = gc[2].Value;
                    }
                    if (sc.type == "Database") dbName = sc.name;
                    // Cuts from "Script Date: " up to the next "*", so the same object scripted at
                    // different times gives the same header text.
                    int i1 = s.IndexOf("Script Date: ");
                    if (i1 > 0)
                    {
                        int i2 = s.IndexOf("*", i1);
                        s = s.Remove(i1, i2 - i1);
                    }
                }
                // 3. handle extended props inlined in table def
                else if (isText)
                {
                    // After the object's first GO, ALTER TABLE constraint lines and CREATE INDEX
                    // lines each open their own block. That block is named after the bracketed
                    // constraint or index and starts with a generated header line.
                    string name = null;
                    string stext = null;
                    if (s.StartsWith("ALTER TABLE"))
                    {
                        if (matchRx(s, @"WITH +CHECK +ADD +CONSTRAINT +(\[[^\]]+\]) +FOREIGN +KEY", ref name)) stext = "ForeignKey";
                        else if (matchRx(s, @"WITH +CHECK +ADD +CONSTRAINT +(\[[^\]]+\]) +CHECK", ref name)) stext = "Check";
                        else if (matchRx(s, @"\] +ADD +CONSTRAINT +(\[[^\]]+\]) +DEFAULT", ref name)) stext = "Default";

                    }
                    else if (s.StartsWith("CREATE"))
                    {
                        if (matchRx(s, @" +INDEX +(\[[^\]]+\]) +ON +", ref name)) stext = "Index";
                    }
                    if (name != null)
                    {
                        isText = isProps = false;
                        sc = new ObjectScript();
                        objLst.Add(sc);
                        sc.name = name;
                        sc.type = stext;
                        sc.txt += @"/****** Object:  " + stext + " " + name + "    ******/\r\n";
                    }
                }
                // 4. normal appendings of script text
                if (!isProps)
                {
                    // A GO line ends the first batch of the object, and from then on step 3 looks
                    // for inline constraints and indexes.
                    if (s.StartsWith("GO"))
                    {
                        // already text - so be careful with handling 'INSERT INTO statements'
                        isText = true;
                    }
                    sc.txt += replace(s, dbName, "[" + dbName + "]") + "\r\n";
                }
            }
            // Blocks are ordered by type, then by name, using culture-aware string comparison.
            objLst.Sort();

            // Writes next to the input, for example a.sql becomes a.sorted.sql.
            using (StreamWriter sw = new StreamWriter(Path.ChangeExtension(fileName, ".sorted.sql")))
            {
                foreach (ObjectScript os in objLst)
                {
                    sw.Write(os.txt);
                }
                sw.Flush();
                sw.Close();
            }
        }
        private class ObjectScript : IComparable<ObjectScript>
        {
            public int CompareTo(ObjectScript other)
            {
                int cmp = type.CompareTo(other.type);
                if (cmp == 0) cmp = name.CompareTo(other.name);
                return cmp;
            }
            public string type = "_";
            public string name = "_";
            public string txt = "";
        }
    }
}
