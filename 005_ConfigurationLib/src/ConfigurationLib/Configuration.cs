/*
 * Reads typed settings from one JSON file loaded once at construction, logging instead of throwing
 * on failure. The constructor builds the root that every Get call reads; if loading fails the root
 * stays null, so each later Get fails, logs an error and returns the type's default.
 */
using System;
using System.IO;
using System.Reflection;
using LogLib;
using Microsoft.Extensions.Configuration;
namespace ConfigurationLib
{
    public class Configuration
    {
        private IConfigurationRoot _config;

        public Configuration(string configFilePath = null)
        {
            if (string.IsNullOrEmpty(configFilePath))
            {
                // If configFilePath is empty, configFilePath = "[ApplicationName].config.json."
                configFilePath = ApplicationName + ".config.json";
            }

            try
            {
                // The file is required and read once, so a missing or malformed file throws here
                // and later edits to it are not seen.
                _config = new ConfigurationBuilder()
                            .AddJsonFile(configFilePath,optional:false,reloadOnChange:false)
                            .Build();
            }
            catch (Exception e)
            {
                Log.Instance.Fatal($"[PCF, Configuration] Configuration \"" + configFilePath + "\" had failed. ",e);
            }

        }

        public T Get<T>(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                Log.Instance.Error($"[PCF, Configuration] Get<{typeof(T)}>(\"Empty Path\"). ", null);
                return default(T);
            }

            try
            {
                // A missing key yields default(T) without logging; a value that cannot convert to
                // T throws and is logged below.
                return _config.GetValue<T>(path);
            }
            catch (Exception e)
            {
                Log.Instance.Error($"[PCF, Configuration] Get<{typeof(T)}>({path}) had failed. ",e);
                return default(T); 
            }
        }
        public String Get(string path)
        {
            return Get<string>(path);
        }

        public static string GetFullPathByRelativePath(string path)
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            if(string.IsNullOrEmpty(path))
            {
                return currentDirectory;
            }
            // If not start with "./" or "../" .etc.
            if(path[0] != '.')
            {
                return path;
            }

            return Path.GetFullPath(path, currentDirectory);
        }

        public string ApplicationName
        {
            get
            {
                // For an entry assembly named MyApp, the default file is MyApp.config.json.
                return Assembly.GetEntryAssembly().GetName().Name;
            }
        }
    }
}
