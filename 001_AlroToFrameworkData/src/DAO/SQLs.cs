/*
 * Loads named SQL command texts from an XML file into a static dictionary on the first Get, then
 * serves them by key. Each top-level element gives its key from its first attribute. Its text
 * comes from a child named default, or from a child named like the DatabaseProvider setting. Reset
 * drops the dictionary, so the next Get reads the file again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using AlroTo.Framework.Core;

namespace AlroTo.Framework.Data.DAO
{
	public static class SQLs
	{

        private static void Load()
        {
            // The SQLFile setting falls back to the value ExecutingAssemblyLocation, which means
            // SQLs.xml in this assembly's folder; any other value is used as the full path.
            string fileLocation;
            string fileLoc = Settings.GetString("SQLFile", "ExecutingAssemblyLocation");
            if (fileLoc == "ExecutingAssemblyLocation") 
                fileLocation = Path.Combine( Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"SQLs.xml" );
            else
                fileLocation = fileLoc;
            // This check runs before the try block, so a missing file surfaces as a plain
            // Exception and is not wrapped in DaoException.
            if (!File.Exists(fileLocation))
                throw new Exception("O arquivo <" + fileLocation + "> não foi encontrado. Verifique a chave <SQLFile>.");
            try
            {
                string provider = Settings.GetString("DatabaseProvider", "");

                XmlDocument doc = new XmlDocument();
                doc.Load(fileLocation);
                foreach (XmlNode node in doc.DocumentElement)
                    ReadCommand(node,provider);
            }
            catch (Exception e)
            {
                throw new DaoException("Erro na leitura do arquivo de comandos SQL. Verifique o seu conteúdo.",e);
            }
        }
 
        private static void ReadCommand(XmlNode node, string provider)
        {

            if (node.Name != "#comment")
            {
                string key = node.Attributes[0].Value;
                foreach (XmlNode cmdnode in node.ChildNodes)
                {
                    // A later matching child overwrites an earlier one, so order decides. With
                    // provider P and children default then P, the P text wins; with P first,
                    // default overwrites it. An empty provider setting matches only default.
                    if (cmdnode.Name == "default" || cmdnode.Name == provider)
                    {
                        if (commands.ContainsKey(key))
                            commands[key] = cmdnode.ChildNodes[0].InnerText;
                        else
                            commands.Add(key, cmdnode.ChildNodes[0].InnerText);
                    }
                }
            }
        }

        static Dictionary<string, string> commands = null;
        static readonly object carregando = new object();
		
		private static void LoadCommands()
		{
			// One caller loads while the others wait; a failed Load is tried again on the next Get.
			lock (carregando)
			if( commands == null ){
				// The field is set before Load because ReadCommand writes straight into it.
				commands = new Dictionary<string, string>();
				try { Load(); }
				catch { commands = null; throw; }
				}
		}
		
		public static string Get(string key)
		{
			LoadCommands();
			if( commands.ContainsKey(key) ){
				Utils.Context = "SQL.Get(" + key + ")";
				return commands[key];
				}
			else
				throw new Exception("SQL command key '" + key + "' not found. Please verify the SQLFile or your code.");
		}

        public static void Reset()
        {
            commands = null;
        }


	}

}
