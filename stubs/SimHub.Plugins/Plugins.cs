// Stand-in for SimHub, the host program: the plug-in API members that NordaNorPlugin calls.
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins
{
    /// <summary>
    /// An empty class in this stub. The real SimHub PluginManager offers the host's properties and
    /// actions, such as adding and setting plug-in properties, and none of them are available here.
    /// </summary>
    public class PluginManager
    {
    }

    public interface IPlugin
    {
        PluginManager PluginManager { get; set; }
        void Init(PluginManager pluginManager);
        void End(PluginManager pluginManager);
    }

    public interface IDataPlugin : IPlugin
    {
        void DataUpdate(PluginManager pluginManager, ref GameData data);
    }

    public interface IWPFSettingsV2
    {
        Control GetWPFSettingsControl(PluginManager pluginManager);
        ImageSource PictureIcon { get; }
        string LeftMenuTitle { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginDescriptionAttribute : Attribute
    {
        public PluginDescriptionAttribute(string description) { Description = description; }
        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAuthorAttribute : Attribute
    {
        public PluginAuthorAttribute(string author) { Author = author; }
        public string Author { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        public PluginNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Plug-in settings kept as JSON, one file per key in the working folder.</summary>
    public static class PluginSettingsExtensions
    {
        public static T ReadCommonSettings<T>(this IPlugin plugin, string key, Func<T> defaultValue)
        {
            string path = SettingsPath(key);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : defaultValue();
        }

        public static void SaveCommonSettings<T>(this IPlugin plugin, string key, T value)
            => File.WriteAllText(SettingsPath(key), JsonConvert.SerializeObject(value, Formatting.Indented));

        static string SettingsPath(string key) => Path.Combine(Environment.CurrentDirectory, key + ".json");
    }
}
