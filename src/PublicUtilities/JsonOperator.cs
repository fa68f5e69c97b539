using Newtonsoft.Json.Linq;
using System.IO;

namespace FlowCheckMac_Net4.PublicUtilities
{
    /// <summary>
    /// json文件操作类
    /// </summary>
    public class JsonOperator
    {
        /// <summary>
        /// 写入json文件，例如：WriteJsonValue（path, "Color", "BackColor", "Blue"）
        /// </summary>
        public static void WriteJsonValue(string path, string section, string key, string value)
        {
            //若文件不存在，创建空文件
            if (!File.Exists(path))
            {
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    fs.Close();
                }
            }

            // An empty file is read as an empty object.
            string text = File.ReadAllText(path);
            JObject json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);

            // If the section doesn't exist, add a new one.
            if (json[section] == null) json[section] = new JObject();

            json[section][key] = value;
            File.WriteAllText(path, json.ToString());
        }
    }
}
