/*
 * Strongly typed access to Resources.resx. It is kept in the source tree rather than generated at
 * build time, because the WPF markup build compiles the code-behind in a temporary project that
 * would not see a generated class.
 */
using System.Resources;

namespace nsLocal.Properties
{
    /// <summary>
    /// Looks up the strings kept in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("nsLocal.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Scripts one user table as CREATE TABLE [schema].[name] with one line per column; takes
        /// the table as @TableName in the form schema.name.
        /// </summary>
        internal static string script_table
        {
            get { return resourceManager.GetString("script_table"); }
        }
    }
}
