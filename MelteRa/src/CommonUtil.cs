/*
 * Shared static helpers for the ad code. GetAdSettingsInfo turns server response headers into an
 * AdSettingsInfo, deriving the platform type, key fields and size in a fixed order from the raw
 * strings. Device information is gathered lazily and the network type is captured once; both then
 * feed the query strings of the ad request and the start and end report URLs. GHSettingsInfo holds
 * the stored settings loaded through StorageUtil; IsSendDayActivit reads and rewrites it to decide
 * whether today's activity report is due. InitNetworkType must run before a URL is built,
 * otherwise itype carries the enum's default value.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;

namespace MelteRa
{
    internal class CommonUtil
    {
        internal static List<AdType> BaseAdapterAdClickList = new List<AdType>() {AdType.SmartAd};

        internal static SettingsInfo GHSettingsInfo;

        internal static Boolean IsAppFirstUsed;

        internal static Random RandomNum = new Random();

        internal static String CurrentAdUrl;

        #region DeviceInfo

        private static DeviceInfo _DeviceInfo;
        internal static DeviceInfo mDeviceInfo
        {
            get
            {
                // The lazy load runs once; a device id that cannot be read leaves only the id empty.
                if (_DeviceInfo == null)
                {
                    InitDeviceInfo();
                }
                return _DeviceInfo;
            }
        }

        internal static void InitDeviceInfo()
        {
            // Assigned before its properties are filled, so if one DeviceStatus read throws, a
            // partly filled object remains and is not rebuilt.
            if (_DeviceInfo == null)
            {
                try
                {
                    _DeviceInfo = new DeviceInfo();

                    _DeviceInfo.Manufacturer = DeviceStatus.DeviceManufacturer;//制造商名称
                    _DeviceInfo.DeviceName = DeviceStatus.DeviceName;//设备名
                    // The unique id is sent Base64-encoded, and escaped for the query, as the uuid
                    // value in every ad and report URL. Without an id the rest is still filled.
                    try
                    {
                        byte[] deviceId = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");

                        _DeviceInfo.DeviceUniqueId = Uri.EscapeDataString(System.Convert.ToBase64String(deviceId));
                    }
                    catch (Exception)
                    {
                    }
                    _DeviceInfo.DeviceFirmwareVersion = DeviceStatus.DeviceFirmwareVersion;//系统软件固件版本
                    _DeviceInfo.DeviceHardwareVersion = DeviceStatus.DeviceHardwareVersion;//系统硬件固件版本
                    _DeviceInfo.DeviceTotalMemory = DeviceStatus.DeviceTotalMemory;//设备总RAM大小
                    _DeviceInfo.ApplicationCurrentMemoryUsage = DeviceStatus.ApplicationCurrentMemoryUsage;//当前用了多少RAM
                    _DeviceInfo.ApplicationPeakMemoryUsage = DeviceStatus.ApplicationPeakMemoryUsage;//峰值用了多少RAM
                    _DeviceInfo.OSVersion = Environment.OSVersion.ToString();//os版本
                    _DeviceInfo.AppVersion = Environment.Version.ToString();//运行时版本
                }
                catch (Exception)
                {
                }
            }
        }

        private static Boolean isNetTypeInit = false;

        private static NetworkInterfaceType _NetType;

        internal static void InitNetworkType()
        {
            if (!isNetTypeInit)
            {
                isNetTypeInit = true;
                // Read only on the first call; later network changes are not seen.
                _NetType = NetworkInterface.NetworkInterfaceType;
            }
        }

        internal static NetworkInterfaceType NetType { get { return _NetType; } }
        #endregion

        internal static void InitSettingsInfo()
        {
            try
            {
                // On failure GHSettingsInfo keeps its previous value, which may be null.
                GHSettingsInfo = StorageUtil.GetSettingInfo();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false only when the stored date equals today. Otherwise it stores today's date
        /// and returns true. If GHSettingsInfo is null, the exception is swallowed, nothing is
        /// saved and every call returns true.
        /// </summary>
        internal static Boolean IsSendDayActivit()
        {
            try
            {
                DateTime now = DateTime.Now;
                if (GHSettingsInfo.LastDayActivity != null)
                {
                    DateInfo lastDate = GHSettingsInfo.LastDayActivity;
                    if (lastDate.Year == now.Year && lastDate.Month == now.Month && lastDate.Day == now.Day)
                    {
                        return false;
                    }
                }
                GHSettingsInfo.LastDayActivity = new DateInfo(now.Year, now.Month, now.Day);
                StorageUtil.UpdateGHSettings(GHSettingsInfo);
            }
            catch
            {
            }
            return true;
        }

        internal static SettingsInfo GetDefaultSettingsInfo()
        {
            SettingsInfo settingsInfo = new SettingsInfo()
            {
                LastDayActivity = new DateInfo(2012, 3, 29),
                Num = 0,
                BackUpMaxNum = 0
            };
            return settingsInfo;
        }

        internal static void OpenMarket(String url)
        {
            // The argument is used as the marketplace content identifier, and the details page
            // opens.
            Microsoft.Phone.Tasks.MarketplaceDetailTask market = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
            market.ContentIdentifier = url;
            market.Show();
        }

        internal static AdSettingsInfo GetAdSettingsInfo(WebHeaderCollection coll)
        {
            AdSettingsInfo settingsInfo = new AdSettingsInfo();
            // The WebHeaderCollection indexer yields null for a missing header, so every string
            // field below may be null.
            settingsInfo.AdType = coll["G-AdType"];
            settingsInfo.Appear = coll["G-Appear"];
            settingsInfo.Style = coll["G-Style"];
            // Must follow the Style read, since width and height are parsed from it.
            GetStyleHightAndWidth(settingsInfo);
            settingsInfo.ClostBtnStyle = "0";
            if (!String.IsNullOrEmpty(settingsInfo.Style))
            {
                settingsInfo.ClostBtnStyle = GetStyleProperty(settingsInfo.Style, "cbtn", 2, '}') ?? "0";
            }
            settingsInfo.Refresh = coll["G-Refresh"];
            settingsInfo.ImpUrl = coll["G-ImpUrl"];//展示监控地址
            settingsInfo.ClikUrl = coll["G-ClkUrl"];
            settingsInfo.FailUrl = coll["G-FailUrl"];
            settingsInfo.Type = coll["G-NetworkType"];
            // Must run after AdType and Type are set, because it reads both.
            settingsInfo.PlatformAdType = GetPlatformType(settingsInfo);
            settingsInfo.Keys = coll["G-NetworkKeys"];
            SetKeysInfo(settingsInfo);

            settingsInfo.AdID = coll["G-AdID"];
            settingsInfo.AdUpdateTime = coll["G-AdUpdateTime"];
            settingsInfo.DayActivityUrl = coll["G-DayActivityUrl"];
            settingsInfo.AppActivityUrl = coll["G-AppActivityUrl"];

            return settingsInfo;
        }

        private static void SetKeysInfo(AdSettingsInfo settingsInfo)
        {
            if (String.IsNullOrEmpty(settingsInfo.Keys))
            {
                return;
            }
            // The first key is AppId, the second UnitId, and the last is parsed as the debug flag
            // whatever the count. For "id|;|unit|;|true" that gives id, unit and true. For a
            // single key "id", the debug parse of "id" fails and IsDebugMode is set to false.
            String[] keys = settingsInfo.Keys.Split(new string[] { "|;|" }, StringSplitOptions.RemoveEmptyEntries);
            if (keys.Length > 0)
            {
                settingsInfo.AppId = keys[0];
                Boolean.TryParse(keys[keys.Length - 1], out settingsInfo.IsDebugMode);
            }
            if (keys.Length > 1)
            {
                settingsInfo.UnitId = keys[1];
            }
        }

        /// <summary>
        /// Defaults of 480 by 80 are set first and remain when Style is empty.
        /// </summary>
        internal static void GetStyleHightAndWidth(AdSettingsInfo settingsInfo)
        {
            settingsInfo.Width = 480;
            settingsInfo.Height = 80;
            if (settingsInfo == null || String.IsNullOrEmpty(settingsInfo.Style))
            {
                return;
            }

            String style = settingsInfo.Style;
            // Width is read up to a comma first. When that gives an empty string or runs past a
            // closing brace, it is read again up to the brace, for when width is the last property.
            String width = GetStyleProperty(style, "width", 2, ',') ?? "480";
            if (String.IsNullOrEmpty(width) || width.Contains("}"))
            {
                width = GetStyleProperty(style, "width", 2, '}') ?? "480";
            }
            String height = GetStyleProperty(style, "height", 2, '}') ?? "80";
            if (String.IsNullOrEmpty(height) || height.Contains(","))
            {
                height = GetStyleProperty(style, "height", 2, ',') ?? "480";
            }
            SetAdSettingsHightWidth(settingsInfo, height, width);
        }

        internal static void SetAdSettingsHightWidth(AdSettingsInfo settingsInfo, String height, String width)
        {
            // A failed parse sets the field to 0, which is then replaced by the default, so
            // unparsable and zero sizes both end as 480 or 80.
            Double.TryParse(width, out settingsInfo.Width);
            if (settingsInfo.Width == 0)
            {
                settingsInfo.Width = 480;
            }
            Double.TryParse(height, out settingsInfo.Height);
            if (settingsInfo.Height == 0)
            {
                settingsInfo.Height = 80;
            }
        }

        /// <summary>
        /// Finds the first occurrence of property and skips its length plus length characters,
        /// which is two for the quote and colon after a quoted name. It then reads up to endChar.
        /// For {"width":320,"height":50}, width ending at ',' gives "320", and height ending at '}'
        /// gives "50". If endChar never appears, the result is an empty string.
        /// </summary>
        internal static String GetStyleProperty(String str, String property, int length, char endChar)
        {
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }
            int index = str.IndexOf(property);
            if (index == -1)
            {
                return null;
            }
            index = index + property.Length + length;
            int index2 = index;
            for (int i = index; i < str.Length; i++)
            {
                if (str[i].Equals(endChar))
                {
                    index2 = i;
                    break;
                }
            }
            return str.Substring(index, index2 - index);
        }

        /// <summary>
        /// An unset FrameworkElement size is NaN, which never equals width or height, so any
        /// positive value is applied; zero or negative values leave the element unchanged.
        /// </summary>
        internal static void SetContainerStyle(System.Windows.FrameworkElement element, double width, double height)
        {
            if (width > 0 && width != element.Width)
            {
                element.Width = width;
            }
            if (height > 0 && height != element.Height)
            {
                element.Height = height;
            }
        }

        internal static AdType GetPlatformType(AdSettingsInfo settingsInfo)
        {
            AdType platformAdType = AdType.None;
            try
            {
                // Only "1" selects a third-party network, mapped from the Type code. Any other
                // AdType value, null included, is treated as Html. A "1" with an unlisted Type
                // code stays None.
                if ("1".Equals(settingsInfo.AdType))
                {
                    switch (settingsInfo.Type)
                    {
                        case "94":
                            platformAdType = AdType.SmartAd;
                            break;
                        case "107":
                            platformAdType = AdType.AirAd;
                            break;
                    }
                }
                else
                {
                    platformAdType = AdType.Html;
                }
            }
            catch { }
            return platformAdType;
        }

        internal static void SetActuralHightWidthByPlayForm(AdSettingsInfo info)
        {
            try
            {
                int width = 0;
                int height = 0;
                // These fixed sizes override the header-derived size; None leaves Width and Height
                // as they were.
                switch (info.PlatformAdType)
                {
                    case AdType.AirAd:
                        width = 456;
                        height = 77;
                        break;
                    case AdType.SmartAd:
                        width = 480;
                        height = 72;
                        break;
                    case AdType.Html:
                        width = 480;
                        height = 80;
                        break;
                }
                if (width > 0 && height > 0)
                {
                    info.Width = width;
                    info.Height = height;
                }
            }
            catch
            {
            }
        }

        internal static String FormAdCallUrl(String unitId, List<String> keyList)
        {
            String keys = String.Empty;
            if (keyList != null)
            {
                // Joins the keys with commas and drops the trailing one, so ["a","b"] becomes
                // "a,b"; a null or empty list sends an empty keys value.
                keyList.ForEach(item => keys += item + ",");
                if (keys.Length > 0)
                {
                    keys = keys.Remove(keys.Length - 1);
                }
            }
            // NetType is appended as its enum name. Random.Next(1, 1000) yields a value from 1 to
            // 999.
            String mUrl = ConstantStr.GH_WebSite_Url + "getad.php?unit_id=" + unitId + "&client=3&ghver="
                + ConstantStr.GH_SDK_Version + "&appver=" + mDeviceInfo.AppVersion
                + "&uuid=" + mDeviceInfo.DeviceUniqueId + "&itype=" + NetType
                + "&pmodel=" + mDeviceInfo.DeviceName
                + "&os_version=" + mDeviceInfo.OSVersion + "&keys=" + keys
                + "&wprandomnum=" + RandomNum.Next(1, 1000);  //wprandmonum为了防止同一秒时建多个广告，Url会一样，网络取广告异常    
            return mUrl;
        }

        internal static String FormAdStatAppOpenUrl(String unitId)
        {
            String url = ConstantStr.GH_WebSite_Url + "userinfo.php?type=au_start&client=3&ghver=" + ConstantStr.GH_SDK_Version
                + "&unit_id=" + unitId + "&uuid=" + mDeviceInfo.DeviceUniqueId;
            return url;
        }

        internal static String FormAdStatAppEndUrl(String unitId, String sid, int imps, int clicks)
        {
            // The time zone and time are local-format display strings that can contain spaces and
            // other reserved characters, so both are escaped for the query.
            String timezone = TimeZoneInfo.Local.DisplayName;  //时区
            String time, url;
            DateTime now = DateTime.Now;
            time = now.ToString();//当前时间
            url = ConstantStr.GH_WebSite_Url + "userinfo.php?type=au_end&client=3&ghver=" + ConstantStr.GH_SDK_Version
                + "&unit_id=" + unitId + "&uuid=" + mDeviceInfo.DeviceUniqueId + "&sid=" + sid +
                "&imps=" + imps + "&clicks=" + clicks + "&timezone=" + Uri.EscapeDataString(timezone) + "&time="
                + Uri.EscapeDataString(time);
            return url;
        }
    }
}
