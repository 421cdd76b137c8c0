/*
 * Loads and saves one object of type T as JSON in a local file, whose path FileHelper resolves
 * from a file name and subfolder. Loading prefers that file and falls back to a same-named file in
 * the "files" folder. Saving writes only the current path, so after the first save, loads stop
 * reading the legacy copy.
 */
using log4net;
using Velsavo.Helpers;
using Newtonsoft.Json;
using System.IO;

namespace Velsavo.Utils
{
    public class PersistentSettingsManager<T>
        where T : class
    {
        private readonly static ILog Logger = LogManager.GetLogger(typeof(PersistentSettingsManager<T>));

        private string LegacyFilePath { get; set; }
        private string FilePath { get; set; }


        public PersistentSettingsManager(string filename, string subfolder = "settings")
        {
            FilePath = FileHelper.GetLocalFilePath(filename, subfolder);
            LegacyFilePath = FileHelper.GetLocalFilePath(filename, "files");
            Logger.Info("Created PS manager for file: " + filename + " --> " + FilePath);
        }

        /// <summary>
        /// Returns null when neither file exists, so the caller must supply defaults.
        /// </summary>
        public T LoadSettings()
        {
            //New / current
            if (File.Exists(FilePath))
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath));
            }
            
            //Legacy
            if (File.Exists(LegacyFilePath))
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(LegacyFilePath));
            }

            //Nothing exists
            return null;
        }

        public void SaveSettings(T settings)
        {
            string json = JsonConvert.SerializeObject(settings);
            File.WriteAllText(FilePath, json);
        }
    }
}
