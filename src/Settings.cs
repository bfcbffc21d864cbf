/*
 * Project and application settings are kept as process-wide static state, loaded once by the
 * static constructor and then edited by the settings dialogs. Project values live in a key = value
 * text file in the project folder, with the password protected by DPAPI for the current Windows
 * user. Editor and diff tool paths live under the current user's registry hive. The dialogs call
 * validateProject to build and test connectionString, then fixDirStructure, then Save.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows;
using System.Data.SqlClient;
using System.Data;

namespace nsLocal
{
    class Settings
    {
        public const string companyName = "Example Consulting";
        public const string copyright = "Example Consulting©  2014";
        public const string productName = "SchemaVersion";
        public const string productVersion = "0.8.256.0";
        /// <summary>
        /// The file name is appended directly to projectDir, so projectDir must end with a
        /// backslash.
        /// </summary>
        public const string projFileName = ".project.scv";
        public const string projFileExt = ".scv";

        /// <summary>
        /// Empty means no project is loaded, and every project step (save, validate, folder
        /// creation) is then skipped.
        /// </summary>
        public static string projectDir = "";
        public static string database = "";
        public static string user = "";
        public static string pass = "";
        public static string server = "localhost";
        /// <summary>
        /// By default each script is wrapped in one transaction, and XACT_ABORT rolls it back on a
        /// runtime error. Load clears both values before reading a file, so a file without these
        /// keys leaves them empty.
        /// </summary>
        public static string scriptHeader = "SET ANSI_NULLS ON;\r\nSET QUOTED_IDENTIFIER ON;\r\nSET XACT_ABORT ON;\r\nBEGIN TRANSACTION BatchTransaction;";
        public static string scriptFooter = "COMMIT TRANSACTION BatchTransaction;";

        /// <summary>
        /// Windows authentication is the default; Load turns it off whenever a user name or
        /// password was read.
        /// </summary>
        public static bool integrated = true;
        public static string textEditorPath = "";
        public static string fileDiffPath = "";
        /// <summary>
        /// validateProject starts from it and sets the server ($$$), the database (###) and the
        /// authentication part.
        /// </summary>
        public static string connectionStringTemplate = "Data Source=$$$;Initial Catalog=###;";
        public static string connectionString = "";
        public static string[] dbList = new string[0];
        

        /// <summary>
        /// Passing null reads only the registry paths; project fields keep their defaults until a
        /// project file is loaded.
        /// </summary>
        static Settings()
        {
            Load(null);
        }
        /// <summary>
        /// Protects the UTF-16 bytes with DPAPI under the current user and returns Base64, so only
        /// the same Windows user can decrypt the value. Null or empty input gives an empty string,
        /// which decrypt maps back to empty.
        /// </summary>
        public static string encrypt(string s)
        {
            if (s == null || s.Length == 0)
                return "";
            var plaintextBytes = Encoding.Unicode.GetBytes(s);
            var protectedBytes = ProtectedData.Protect(plaintextBytes, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }
        /// <summary>
        /// Reverses encrypt. Input that is not Base64, or that was protected by another user,
        /// throws to the caller.
        /// </summary>
        public static string decrypt(string s)
        {
            if (s == null || s.Length == 0)
                return "";
            var protectedbytes = Convert.FromBase64String(s);
            var plaintextBytes = ProtectedData.Unprotect(protectedbytes, null, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(plaintextBytes);
        }


        /// <summary>
        /// Writes the project file, creating its folder first, then the registry paths. With no
        /// project loaded, only the registry is written. Any exception is shown in a message box
        /// and returned as false.
        /// </summary>
        public static bool Save()
        {
            try
            {
                if (projectDir.Length > 0)
                {
                    if (!Directory.Exists(projectDir))
                    {
                        Directory.CreateDirectory(projectDir);
                    }
                    using (StreamWriter sw = new StreamWriter(projectDir + projFileName, false))
                    {
                        sw.WriteLine("# SchemaVersion settings file");
                        sw.WriteLine("Server = " + server);
                        sw.WriteLine("Database = " + database);
                        // Only one authentication form is written: either Integrated = True, or
                        // the user name with the encrypted password.
                        if (integrated)
                        {
                            sw.WriteLine("Integrated = "+integrated);
                        }
                        else
                        {
                            sw.WriteLine("UserName = "+user);
                            sw.WriteLine("Password = " + encrypt(pass));
                        }
                        // The value goes on the lines after its key, and Load collects those lines
                        // until the next known key; any blank lines picked up this way are trimmed
                        // later by validateProject.
                        if (scriptHeader.Length > 0) sw.WriteLine("\r\nScript_Header = \r\n" + scriptHeader);
                        if (scriptFooter.Length > 0) sw.WriteLine("\r\nScript_Footer = \r\n" + scriptFooter);
                    }
                }
                RegistryKey rkApp;
                // CreateSubKey opens the key or creates it, so the first save also creates the
                // location that Load reads.
                rkApp = Registry.CurrentUser.CreateSubKey(@"Software\SchemaVersion");
                if (rkApp != null)
                {
                    rkApp.SetValue("EditorPath", textEditorPath);
                    rkApp.SetValue("DiffPath", fileDiffPath);
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads a project file into the static fields and takes projectDir from its path, then
        /// reads the editor and diff paths from the registry in every case. Lines are trimmed,
        /// lines starting with # are skipped, and keys are matched without regard to case.
        /// </summary>
        public static void Load(string fileName)
        {
            string line;
            bool isScriptHeader;
            bool isScriptFooter;

            if (fileName != null)
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    // Values are reset first, so a key missing from the file does not keep the
                    // previous project's value.
                    server = database = user = pass = scriptFooter = scriptHeader = "";
                    server = "localhost";
                    integrated = true;
                    // For example, C:\Work\Db\.project.scv gives C:\Work\Db\, which keeps the
                    // trailing backslash that later paths rely on.
                    projectDir = fileName.Replace(projFileName, "");
                    isScriptHeader = false;
                    isScriptFooter = false;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string s = line.Trim();
                        if (s.IndexOf("#") == 0)
                        {
                            continue;
                        }
                        // p > 0 requires a non-empty key; a line that starts with = or has no = at
                        // all is treated as script text.
                        int p = s.IndexOf('=');
                        if (p > 0)
                        {
                            string key = s.Substring(0, p).Trim().ToUpper();
                            string value = s.Substring(p + 1).Trim();
                            switch (key)
                            {
                                case "DATABASE":
                                    isScriptHeader = isScriptFooter = false;
                                    database = value;
                                    break;
                                case "USERNAME":
                                    isScriptHeader = isScriptFooter = false;
                                    user = value;
                                    break;
                                case "PASSWORD":
                                    isScriptHeader = isScriptFooter = false;
                                    pass = decrypt(value);
                                    break;
                                case "INTEGRATED":
                                    isScriptHeader = isScriptFooter = false;
                                    integrated = (value.ToUpper() == "TRUE");
                                    break;
                                case "SERVER":
                                    isScriptHeader = isScriptFooter = false;
                                    server = value;
                                    break;
                                case "SCRIPT_HEADER":
                                    isScriptFooter = false;
                                    isScriptHeader = true;
                                    // The text after the key starts the header, and the following
                                    // lines are appended until another known key switches this
                                    // mode off.
                                    scriptHeader = value + "\r\n";
                                    break;
                                case "SCRIPT_FOOTER":
                                    isScriptHeader = false;
                                    isScriptFooter = true;
                                    scriptFooter = value + "\r\n";
                                    break;
                                // A line with an unknown key, such as SQL containing =, continues
                                // the header or footer being read, using the untrimmed original
                                // line.
                                default:
                                    if (isScriptHeader) scriptHeader = scriptHeader + line + "\r\n";
                                    if (isScriptFooter) scriptFooter = scriptFooter + line + "\r\n";
                                    break;
                            }
                        }
                        else
                        {
                            if (isScriptHeader) scriptHeader = scriptHeader + line + "\r\n";
                            if (isScriptFooter) scriptFooter = scriptFooter + line + "\r\n";
                        }

                    }
                    // Credentials in the file override any Integrated line.
                    if (user.Length>0 || pass.Length > 0) integrated=false;
                    // Both results are ignored, so failures here only show messages.
                    fixDirStructure();
                    validateProject();
                }
            }
            RegistryKey rkApp;
            Object objValue;
            rkApp = Registry.CurrentUser.OpenSubKey(@"Software\SchemaVersion");
            if (rkApp != null)
            {
                objValue = rkApp.GetValue("EditorPath");
                if (objValue != null) textEditorPath = objValue.ToString();
                objValue = rkApp.GetValue("DiffPath");
                if (objValue != null) fileDiffPath= objValue.ToString();
            }
        }
        /// <summary>
        /// Shows msg when isError is true and returns isError unchanged, so a check and its message
        /// fit in one if condition.
        /// </summary>
        public static bool showIfError(bool isError, string msg)
        {
            if (isError) MessageBox.Show(msg, "Error");
            return isError;
        }

        /// <summary>
        /// Returns false after showing a message at the first failed check or failed connection
        /// test. Returns true without any checks when no project is loaded.
        /// </summary>
        public static bool validateProject()
        {
            if (projectDir.Length > 0)
            {
                // Trimming also removes the line break that Load appends after each header and
                // footer line.
                scriptHeader = scriptHeader.Trim();
                scriptFooter = scriptFooter.Trim();
                if (showIfError(database.Length==0 || server.Length == 0 || projectDir.Length == 0, "Connection settings are invalid!")) return false;
                if (showIfError(!integrated && (user.Length==0 || pass.Length == 0), "Connection settings are invalid!")) return false;
                if (projectDir[projectDir.Length-1]!='\\') projectDir = projectDir+'\\';
                // For example, server localhost and database Sales give Data
                // Source=localhost;Initial Catalog=Sales;Integrated Security=True. The builder
                // quotes each value, so a ; or = in a name or password stays part of it.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionStringTemplate);
                builder.DataSource = server;
                builder.InitialCatalog = database;
                if (integrated)
                {
                    builder.IntegratedSecurity = true;
                }
                else
                {
                    builder.UserID = user;
                    builder.Password = pass;
                }
                connectionString = builder.ConnectionString;
                string conErr = testConnection();
                if (conErr != null)
                {
                    MessageBox.Show(conErr, "Error");
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Creates the project folder and its procedures, functions, triggers, views and tables
        /// subfolders, leaving existing ones as they are. Errors are shown and returned as false.
        /// </summary>
        public static bool fixDirStructure()
        {
            if (projectDir.Length > 0)
            {
                try
                {
                    if (!Directory.Exists(projectDir)) Directory.CreateDirectory(projectDir);
                    if (!Directory.Exists(projectDir + "procedures")) Directory.CreateDirectory(projectDir + "procedures");
                    if (!Directory.Exists(projectDir + "functions")) Directory.CreateDirectory(projectDir + "functions");
                    if (!Directory.Exists(projectDir + "triggers")) Directory.CreateDirectory(projectDir + "triggers");
                    if (!Directory.Exists(projectDir + "views")) Directory.CreateDirectory(projectDir + "views");
                    if (!Directory.Exists(projectDir + "tables")) Directory.CreateDirectory(projectDir + "tables");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Asks the server for the current database name and returns null when it matches database,
        /// ignoring case; otherwise it returns an error text. Exceptions become their message, and
        /// the finally block closes the connection if it is still open.
        /// </summary>
        public static string testConnection()
        {
            string errorMsg = null;
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = connectionString;
            try
            {
                using (conn)
                {

                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "SELECT DB_NAME() AS DataBaseName";
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    conn.Open();
                    SqlDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        // A name other than the configured database counts as a failure even
                        // though the connection opened.
                        if (reader[0].ToString().ToUpper() != database.ToUpper())
                        {
                            errorMsg = "Could not connect to database '" + database + "'";
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return errorMsg;
        }


    }
}
