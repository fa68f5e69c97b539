/*
 * Static state shared between the serial receiver in CommunityModel and the rest of the
 * application. Setting OriginContentString also sets IsRefresh.
 */
using System;
using System.IO;
using System.Text;

namespace FlowCheckMac_Net4.Models
{
    /// <summary>
    /// 全局类
    /// </summary>
    public class Global
    {
        /// <summary>
        /// 原始报文集合
        /// </summary>
        public static OriginContents OriginContent { get; set; }
        /// <summary>
        /// 原始数据表格要显示的各个字段
        /// </summary>
        public static GridColumnShow GridColumnShow;
        /// <summary>
        /// If the AppData variable is missing, the null concatenates as empty and the path becomes
        /// "\WaterFactory\".
        /// </summary>
        public static string Path { get; } = Environment.GetEnvironmentVariable("AppData") + "\\WaterFactory\\";
        public static LangsModel LangsModel;
        public static object LockObj = new object();

        //缓冲大字符串
        public static StringBuilder stringBuffer = new StringBuilder();

        //异步接收的全部字符串
        private static string _originContentString = "";
        public static string OriginContentString
        {
            get
            {
                return _originContentString;
            }
            set
            {
                _originContentString = value;
                // Set on every assignment, even when the value is the same; nothing here clears
                // it.
                IsRefresh = true;
            }
        }
        public static OriginContents FillTableContent = new OriginContents();//填充每行数据的表格

        public static bool IsRefresh { get; set; }

        /// <summary>
        /// Set and cleared by the receive loop of CommunityModel.Start(portName, ...).
        /// </summary>
        public static bool IsBuffering { get; set; }
    }
}
