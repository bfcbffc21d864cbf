/*
 * Holds one database object definition, taken from either the server or a script file, with its
 * schema, name, type, text and time. fromReader builds one from a row of query and rewrites its
 * CREATE header to [schema].[name]. fromFile parses the header from a script and uses the file
 * time instead. Both rely on getTypeSchemaName, which reads the first CREATE line.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace nsLocal
{
    class SP
    {
        public string fullName;
        public string name;
        public string schema;
        public string type;
        public string text;
        public string fileName;
        public DateTime modTime;

        public SP(string schema, string name, string type, DateTime modTime, string text)
        {
            this.schema=schema;
            this.name=name;
            this.type=type;
            this.modTime = modTime;
            this.text=text;
            this.fullName = schema + "." + name;
        }
        public static SP fromReader(SqlDataReader reader)
        {
            // Columns are read by position, in the order that query selects them.
            SP sp = new SP((string)reader[0], (string)reader[1], (string)reader[2], (DateTime)reader[3], "");
            sp.text = (string)reader[4];
            string expStart = "[" + sp.schema+"].["+ sp.name + "]";
            // When the definition does not already contain [schema].[name], the name found after
            // CREATE is replaced with it there; the body is left as it is. For example, CREATE
            // PROCEDURE dbo.GetOrders becomes CREATE PROCEDURE [dbo].[GetOrders].
            if (sp.text.IndexOf(expStart)<0)
            {
                string foundType, foundSchema, foundName, foundFullName;
                getTypeSchemaName(out foundType, out foundSchema, out foundName, out foundFullName, ref sp.text);
                Regex header = new Regex(@"^(\s*CREATE\s+" + foundType + @"\s+)" + Regex.Escape(foundFullName), RegexOptions.IgnoreCase | RegexOptions.Multiline);
                sp.text = header.Replace(sp.text, m => m.Groups[1].Value + expStart, 1);
                
            }
            sp.fullName = sp.schema + "." + sp.name;
            return sp;
        }
        public static void getTypeSchemaName(out string type, out string schema, out string name, out string fullName, ref string txt)
        {
            // Finds a line starting with CREATE and an object kind; group 2 is the name up to
            // whitespace, an opening parenthesis or @. Without a match, all outputs stay
            // UNDEFINED.
            string pattern = @"^\s*CREATE\s+(TABLE|PROCEDURE|FUNCTION|TRIGGER|VIEW)\s+([^\s\(@]+)";
            fullName=type=name=schema="UNDEFINED";
            MatchCollection mc = Regex.Matches(txt, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if(mc.Count>0)
            {
                GroupCollection gc=mc[0].Groups;
                type = gc[1].Value.ToUpperInvariant();
                fullName = gc[2].Value;
                // Brackets are dropped before splitting, so [dbo].[X] gives schema dbo and name X,
                // and a name without a dot gives an empty schema.
                string[] parts = fullName.Replace("[", "").Replace("]", "").Split('.');
                if (parts.Length > 1)
                {
                    schema = parts[0];
                    name = parts[1];
                }
                else
                {
                    schema = "";
                    name = parts[0];
                }
            }
        }

        public static SP fromFile(string fileName, DateTime fileTime, ref string txt)
        {
            SP sp = new SP("", "", "", DateTime.MinValue, txt);
            sp.fileName = fileName;
            getTypeSchemaName(out sp.type, out sp.schema, out sp.name, out sp.fullName, ref txt);
            // Bracket-free, so it matches the schema.name form that fromReader builds.
            sp.fullName = sp.fullName.Replace("[", "").Replace("]", "");
            sp.modTime = fileTime;
            return sp;
        }

        public static string query = @"
select s.name,t.name , 
case t.type  
WHEN 'P' THEN 'PROCEDURE' 
WHEN 'TR' THEN 'TRIGGER' 
WHEN 'V' THEN 'VIEW' 
WHEN 'FN' THEN 'FUNCTION' 
WHEN 'TF' THEN 'FUNCTION' 
WHEN 'IF' THEN 'FUNCTION' 
WHEN 'U' THEN 'TABLE' 
END, 
t.modify_date, OBJECT_DEFINITION(t.object_id) as ROUTINE_DEFINITION 
from  sys.objects as t 
left join sys.schemas as s on t.schema_id=s.schema_id 
where t.type in ('P','TR','V','FN','TF','IF','U') ";
        public static string tblQuery = Properties.Resources.script_table;
    }
}
