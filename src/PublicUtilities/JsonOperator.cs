namespace FlowCheckMac_Net4.PublicUtilities
{
    /// <summary>
    /// json文件操作类
    /// </summary>
    public class JsonOperator
    {
        /// <summary>
        /// Every argument is ignored; calling this writes nothing.
        /// </summary>
        public static void WriteJsonValue(string path, string section, string key, string value) { }
    }
}
