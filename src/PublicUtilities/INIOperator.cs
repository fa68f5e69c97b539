using System.IO;

namespace FlowCheckMac_Net4.PublicUtilities
{
    /// <summary>
    /// INI文件操作类
    /// </summary>
    public class INIOperator
    {
        /// <summary>  
        /// 写入INI文件，例如：IniWriteValue（"Color", "BackColor", "Blue"）  
        /// </summary>
        public static void WriteIniValue(string path, string section, string key, string value)
        {
            // Both methods create an empty file first when none exists, so IniFile.Ini always has
            // a file to load.
            if (!File.Exists(path))
            {
                // FileMode.Create makes a zero-length file; the using block disposes it before the
                // INI loader opens the same path.
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fs.Close();
                }
            }
            //创建要读取的项目对象
            IniFile.Ini ini = new IniFile.Ini(path);

            // If the section doesn't exist, add a new one.
            if (ini[section] == null) ini.Add(new IniFile.Section(section));

            // If the Setting doesn't exist, add a new one.
            if (ini[section][key].IsEmpty()) ini[section].Add(new IniFile.Property(key, ""));

            // Set the setting value.
            ini[section][key] = value;

            // Save to the new file.
            ini.SaveTo(path);
        }


        /// <summary>  
        /// 读INI文件，例如：GetIniValue（"Color", "BackColor", "Red"）  
        /// </summary>
        public static void ReadIniValue(string path, string section, string key, out string value, string defaultValue)
        {
            // The default is set first so every early return or missing entry leaves the caller
            // with defaultValue.
            value = defaultValue;

            //若文件不存在，创建空文件
            if (!File.Exists(path))
            {
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fs.Close();
                }
            }

            // Reading also creates the file when absent, so a read alone can leave an empty INI
            // file on disk.
            IniFile.Ini ini = new IniFile.Ini(path);
            if (ini[section] != null)
            {
                // An entry that exists but is empty also keeps the default, since IsEmpty is
                // checked rather than null.
                if (!ini[section][key].IsEmpty()) value = (string)ini[section][key];
            }
        }
    }
}
