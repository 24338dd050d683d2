using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public class ApplicationSetting
    {
        static readonly ApplicationSetting instance = new ApplicationSetting();

        public static ApplicationSetting GetApplicationSettingInstance()
        {
            return instance;
        }

        /* The device this window shows; set by the start */
        public DeviceInfo CurrentDevice { get; set; }

        /* The UI culture's name, such as "en-US" */
        public string CurrentCulture { get; set; } = CultureInfo.CurrentUICulture.Name;

        public Dictionary<string, string> EnglishDictionary
        {
            get { return ReadStringTable("en-US"); }
        }

        /* The string table of CurrentCulture, the English one where none ships for it */
        public Dictionary<string, string> OthersDictionary
        {
            get { return ReadStringTable(CurrentCulture) ?? EnglishDictionary; }
        }

        /* The Strings/<culture>.txt table beside the program, one key=value a line; null when none ships */
        static Dictionary<string, string> ReadStringTable(string culture)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings", culture + ".txt");
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllLines(path).Where(l => l.Contains("=")).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
        }
    }
}
