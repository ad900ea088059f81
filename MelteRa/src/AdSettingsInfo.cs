/*
 * Data shapes the ad code passes around. CommonUtil.GetAdSettingsInfo fills AdSettingsInfo from
 * server response headers and derives PlatformAdType, the size and the key fields from the raw
 * strings. SettingsInfo, with its DateInfo, is the locally stored record that CommonUtil loads and
 * updates to decide whether the daily activity report is due. DescriptionEventArgs carries an ad
 * type and text to event handlers. ConstantStr holds the server base addresses, SDK version and
 * storage markers used when URLs and settings files are built.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Phone.Info;
using System.Windows;
using System.ComponentModel;

namespace MelteRa
{
    //广告类型
    [DataContract]
    [Description("广告类型")]
    public enum AdType
    {
        //无广告
        [DataMember]
        [Description("无广告")]
        None = 0x0,

        //无第三方代码的html广告
        [DataMember]
        [Description("自主广告")]
        Html = 1,

        //亿动
        [DataMember]
        [Description("亿动广告")]
        SmartAd = 2,

        //AirAd
        [DataMember]
        [Description("AirAd广告")]
        AirAd = 4,
    }

    internal class AdSettingsInfo
    {
        public string AdType;
        public string Appear;
        public string Refresh;
        public string Style;
        /// <summary>
        /// Width and Height start from the Style header and can later be replaced by fixed
        /// per-platform sizes in CommonUtil.SetActuralHightWidthByPlayForm.
        /// </summary>
        public double Height;
        public double Width;
        /// <summary>
        /// Stays "0" when Style is empty or has no cbtn property.
        /// </summary>
        public string ClostBtnStyle;
        public string ImpUrl;
        public string ClikUrl;
        public string FailUrl;
        public string Type;
        /// <summary>
        /// Not read from a header: CommonUtil.GetPlatformType derives it from AdType and Type.
        /// </summary>
        public AdType PlatformAdType;
        /// <summary>
        /// Raw network key string that CommonUtil.SetKeysInfo splits on "|;|" into AppId, UnitId
        /// and IsDebugMode.
        /// </summary>
        public string Keys;

        //Keys中的信息
        public string AppId;
        public string UnitId;
        public bool IsDebugMode;

        public string AdID;
        public string AdUpdateTime;
        public string DayActivityUrl;
        public string AppActivityUrl;
    }

    internal class Style
    {
    }

    internal class ConstantStr
    {
        internal readonly static string GH_WebSite_Url = "http://ads.sampleads.example/";
        internal readonly static string GH_Dev_WebSite_Url = "http://devads.sampleads.example/"; 
        internal static readonly string GH_DevApi_WebSite_Url = "http://devapi.sampleads.example/";

        internal readonly static string GH_SDK_Version = "1.1";

        internal readonly static String GH_SettingsInfo = "GH_SettingsInfo";

        /// <summary>
        /// Separates the records in the settings files that StorageUtil writes and reads.
        /// </summary>
        internal readonly static String GH_SplitStr = "|o;o|";
        internal readonly static String GH_NameTail = ":";
    }

    /// <summary>
    /// 事件状态和描述
    /// </summary>
    [Description("事件状态和描述")]
    public class DescriptionEventArgs : EventArgs
    {
        private AdType _AdType;
        private String _Description;

        internal DescriptionEventArgs(AdType type, String description)
        {
            _AdType = type;
            _Description = description;
        }

        [Description("广告类型")]
        public AdType AdType
        {
            get
            {
                return _AdType;
            }
        }

        [Description("描述")]
        public String Description
        {
            get
            {
                return _Description;
            }
        }
    }

    internal class SettingsInfo
    {
        public DateInfo LastDayActivity;  
        public int Num;
        public int BackUpMaxNum;
    }

    internal class DateInfo
    {
        public DateInfo(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        /// <summary>
        /// Each part that is null, empty or not a number falls back on its own to a fixed default,
        /// so a partly corrupt stored date still yields a complete DateInfo.
        /// </summary>
        public DateInfo(string year, string month, string day)
        {
            if (!int.TryParse(year, out Year))
            {
                Year = 2012;
            }
            if (!int.TryParse(month, out Month))
            {
                Month = 04;
            }
            if (!int.TryParse(day, out Day))
            {
                Day = 01;
            }
        }

        public int Year;
        public int Month;
        public int Day;
    }
}
