using System;
using System.IO;
using Alsaren.DataManager.Base;
using Alsaren.Models.Base.ParamMetas;

namespace Alsaren.Infrastructure
{
    /// <summary>
    /// Reads program settings from Settings.pp in the program's folder, in the .pp format; the file
    /// is read again at each call, and a missing file, section or tag gives the caller's default.
    /// </summary>
    public static class ResourceManager
    {
        private const string SettingsFileName = "Settings.pp";

        public static T GetValue<T>(string section, string tag, T def)
        {
            string path = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
            if (!AlsarenFile.Exists(path) || ConverterManager<T>.Convert == null)
            {
                return def;
            }

            try
            {
                using (var file = new AlsarenFileStream(path, FileMode.Open))
                {
                    foreach (var paramSection in new ImagePPLoader().LoadDefaultValues(file))
                    {
                        if (paramSection.Name != section)
                        {
                            continue;
                        }
                        foreach (var pair in paramSection.Parameters)
                        {
                            if (pair.Key == tag)
                            {
                                return ConverterManager<T>.Convert(pair.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError("ResourceManager.GetValue({0}.{1}) failed, default will be used. ex:{2}", section, tag, ex.Message);
            }
            return def;
        }
    }
}
