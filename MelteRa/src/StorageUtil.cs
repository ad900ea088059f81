/*
 * Persists two kinds of settings in isolated storage as text, each entry written as GH_NameTail,
 * name, GH_NameTail, value and GH_SplitStr. One file holds the last activity date plus the
 * counters Num and BackUpMaxNum, and up to ten ad-settings files, slots 0 to 9, form a ring.
 * UpdateAdSettings writes slot Num, then AddGHSettingsNum advances Num, raises BackUpMaxNum and
 * saves the counters; GetAdSettings reads a random slot from 0 to BackUpMaxNum. Both read
 * CommonUtil.GHSettingsInfo, so it must be set before they run, and the folder created by
 * GetSettingInfo must exist before any write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;

namespace MelteRa
{
    /// <summary>
    /// 文件操作工具类
    /// </summary>
    class StorageUtil
    {
        /// <summary>
        /// GHSettings数据存储路径
        /// </summary>
        private static string mDicPath = "JaltaVelForder";//存储文件的文件夹
        /// <summary>
        /// JaltaVelSettings数据存储文件名
        /// </summary>
        private static string mFileName = "GHSettings.txt";//当前的GH信息配置文件名
        /// <summary>
        /// 备份GHAdSettings数据对象
        /// </summary>
        private static string mBackupAdSettingsFileName = "JaltaVelSettingsFile";//要存储的文件名

        /// <summary>
        /// 获取GHSettings，主要用来获取备份数据中当前有效的数据
        /// </summary>
        /// <returns></returns>
        internal static SettingsInfo GetSettingInfo()
        {
            // Stays null only if reading throws before it is set, in which case defaults are
            // returned at the end.
            SettingsInfo info = null;
            try
            {
                string path = mDicPath + "/" + mFileName;
                bool isNeedNew = false;
                using (var isStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing folder is treated as the first run: the folder is created,
                    // IsAppFirstUsed is set, and defaults are written and returned without reading
                    // the file.
                    if (!isStore.DirectoryExists(mDicPath))
                    {
                        try
                        {
                            isStore.CreateDirectory(mDicPath);
                        }
                        catch { }
                        CommonUtil.IsAppFirstUsed=true;
                        isNeedNew = true;
                        info = CommonUtil.GetDefaultSettingsInfo();
                        UpdateGHSettings(info);
                    }
                    if (!isNeedNew)
                    {
                        // OpenOrCreate turns a missing file into an empty one; the empty text then
                        // yields a blank SettingsInfo with zero counters rather than the defaults,
                        // since the result is not null.
                        using (IsolatedStorageFileStream isStream = isStore.OpenFile(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                        {
                            byte[] source = new byte[isStream.Length]; // 字节数组
                            isStream.Read(source, 0, source.Length);//把流写入字节数组
                            string settingStr = UTF8Encoding.UTF8.GetString(source, 0, source.Length);

                            //转成info类
                            info = ConverStrToSettingsInfo(settingStr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ServerOperationControler.SendErrorInfo(e);
            }
            if (info == null)
            {
                info = CommonUtil.GetDefaultSettingsInfo();
            }
            return info;
        }

        /// <summary>
        /// 更改GHSettings数据
        /// </summary>
        /// <param name="info"></param>
        internal static void UpdateGHSettings(SettingsInfo info)
        {
            string path = mDicPath + "/" + mFileName;
            string infoStr = ConvertGHSettingsToStr(info);
            UpdateStorageFileInfo(path, infoStr);
        }

        /// <summary>
        /// 获取当前最新的热缓存GHAdSetting
        /// </summary>
        /// <returns></returns>
        internal static AdSettingsInfo GetAdSettings()
        {
            AdSettingsInfo result = new AdSettingsInfo();
           Random random = new Random();
           // Next is exclusive at its upper bound, so adding 1 includes BackUpMaxNum: with
           // BackUpMaxNum 3 the slot is 0, 1, 2 or 3.
           int curNum = random.Next(CommonUtil.GHSettingsInfo.BackUpMaxNum+1);
           try
           {
               string path = FormatAdSettingsFilePath(curNum);
               using (var isStore = IsolatedStorageFile.GetUserStoreForApplication())
               {
                   // A slot never written is created empty here and produces a blank
                   // AdSettingsInfo; on an exception the empty one made above is returned.
                   using (IsolatedStorageFileStream isStream = isStore.OpenFile(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                   {
                       byte[] source = new byte[isStream.Length]; // 字节数组
                       isStream.Read(source, 0, source.Length);//把流写入字节数组
                       string settingsStr = UTF8Encoding.UTF8.GetString(source, 0, source.Length);
                       result = ConverStrToAdSettingsInfo(settingsStr);
                   }
               }
           }
           catch (Exception e)
           {
               ServerOperationControler.SendErrorInfo(e);
           }
           return result;
        }

        /// <summary>
        /// Counts calls to UpdateAdSettings for the life of the process; it is never reset, so at
        /// most ten writes happen per run.
        /// </summary>
        static int AdSettingsUpdateNumCount;
        /// <summary>
        /// 更改当前的GHAdSetting,用来做热缓存
        /// </summary>
        /// <param name="adSettingsInfo"></param>
        internal static void UpdateAdSettings(AdSettingsInfo adSettingsInfo)
        {

            // Past ten calls, updates are dropped silently. The count rises before the write, so a
            // failed write still uses one of the ten.
            if (AdSettingsUpdateNumCount >= 10)
            {
                return;
            }
            try
            {
                AdSettingsUpdateNumCount++;
                // The slot is written before Num advances, so the next call writes the following
                // slot.
                var curNum = CommonUtil.GHSettingsInfo.Num;//从GHS中获取当前的热缓存文件
                string path = FormatAdSettingsFilePath(curNum);
                string settingsStr = ConvertAdSettingsToStr(adSettingsInfo);
                UpdateStorageFileInfo(path, settingsStr);
                AddGHSettingsNum();

            }
            catch (Exception e)
            {
                ServerOperationControler.SendErrorInfo(e);
            }

        }

       internal static void AddGHSettingsNum()
        {
            var curNum = CommonUtil.GHSettingsInfo.Num;
            // BackUpMaxNum tracks the highest slot written, which bounds the random pick in
            // GetAdSettings: Num 9 with BackUpMaxNum 8 gives BackUpMaxNum 9 and Num 0, so later
            // writes overwrite slot 0 while reads still range over 0 to 9.
            if (CommonUtil.GHSettingsInfo.BackUpMaxNum < curNum)
            {
                CommonUtil.GHSettingsInfo.BackUpMaxNum = curNum;
            }
            CommonUtil.GHSettingsInfo.Num = (curNum + 1) % 10;//当前数小于10则存储，否则覆盖第一个文件
            // The counters are saved at once so the ring position survives a restart.
            UpdateGHSettings(CommonUtil.GHSettingsInfo);
        }

        /// <summary>
        /// 更新当前某个文件的内容
        /// </summary>
        /// <param name="path"></param>
        /// <param name="value"></param>
        internal static void UpdateStorageFileInfo(string path, string value)
        {
            try
            {
                using (var isStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create truncates an existing file, so it holds only the new value.
                    // The folder must already exist, otherwise the open throws and the write ends
                    // in the catch.
                    using (IsolatedStorageFileStream isStream = isStore.OpenFile(path, FileMode.Create, FileAccess.ReadWrite))
                    {
                        byte[] source = UTF8Encoding.UTF8.GetBytes(value);
                        isStream.Write(source, 0, source.Length);
                    }
                }
            }
            catch (Exception e)
            {
                ServerOperationControler.SendErrorInfo(e);
            }
        }

        static SettingsInfo ConverStrToSettingsInfo(string settingStr)
        {
            SettingsInfo info=new SettingsInfo();
            if (!string.IsNullOrEmpty(settingStr))
            {
                // RemoveEmptyEntries drops the empty piece after the trailing separator that
                // SBAppend leaves.
                string[] datas = settingStr.Split(new string[] { ConstantStr.GH_SplitStr }, StringSplitOptions.RemoveEmptyEntries);
                List<string> dataList = new List<string>();
                foreach (var str in datas)
                {
                    dataList.Add(str);
                }
                var Year = GetSettingValue(dataList, "Year");
                var Month = GetSettingValue(dataList, "Month");
                var Day = GetSettingValue(dataList, "Day");
                var Num = GetSettingValue(dataList, "Num");
                var BackUpMaxNum = GetSettingValue(dataList, "BackUpMaxNum");
                info.LastDayActivity = new DateInfo(Year, Month, Day);
                // Missing or non-numeric counters leave 0, since TryParse sets its out value to
                // zero on failure.
                int.TryParse(Num, out info.Num);
                int.TryParse(BackUpMaxNum, out info.BackUpMaxNum);
            }
            return info;
        }

        static string GetSettingValue(List<string> dataList, string name)
        {
            string result = string.Empty;
            // The name is wrapped in the tail marker on both sides, so an entry K + "Num" + K +
            // "4", with K being GH_NameTail, yields "4".
            string key = ConstantStr.GH_NameTail + name + ConstantStr.GH_NameTail;
            try
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Contains matches the key anywhere, but the value is cut by removing
                    // key.Length characters from the start, so the key is expected to lead the
                    // entry. A found entry is removed from the list, so each entry answers one
                    // lookup; an absent name gives an empty string.
                    if (dataList[i].Contains(key))
                    {
                        result = dataList[i].Remove(0, key.Length);
                        dataList.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ServerOperationControler.SendErrorInfo(e);
            }
            return result;
        }

        static string ConvertGHSettingsToStr(SettingsInfo info)
        {
            StringBuilder sb = new StringBuilder();
            // Lookup is by name, so the order written here need not match the order of reading.
            SBAppend(sb, "Year", info.LastDayActivity.Year.ToString());
            SBAppend(sb, "Month", info.LastDayActivity.Month.ToString());
            SBAppend(sb, "Day", info.LastDayActivity.Day.ToString());
            SBAppend(sb, "Num", info.Num.ToString());
            SBAppend(sb, "BackUpMaxNum", info.BackUpMaxNum.ToString());
            return sb.ToString();
        }

        static string ConvertAdSettingsToStr(AdSettingsInfo info)
        {
            StringBuilder sb = new StringBuilder();
            SBAppend(sb, "AdID", info.AdID);
            SBAppend(sb, "AdType", info.AdType);
            SBAppend(sb, "AdUpdateTime", info.AdUpdateTime);
            SBAppend(sb, "AppActivityUrl", info.AppActivityUrl);
            SBAppend(sb, "Appear", info.Appear);
            SBAppend(sb, "AppId", info.AppId);
            SBAppend(sb, "ClikUrl", info.ClikUrl);
            SBAppend(sb, "ClostBtnStyle", info.ClostBtnStyle);
            SBAppend(sb, "DayActivityUrl", info.DayActivityUrl);
            SBAppend(sb, "FailUrl", info.FailUrl);
            SBAppend(sb, "Height", info.Height.ToString());
            SBAppend(sb, "ImpUrl", info.ImpUrl);
            // IsDebugMode is written, but the reader sets it to false whatever was stored.
            SBAppend(sb, "IsDebugMode", info.IsDebugMode.ToString());
            SBAppend(sb, "Keys", info.Keys);
            // The enum is stored as its integer value and cast back on reading.
            SBAppend(sb, "PlatformAdType", ((int)info.PlatformAdType).ToString());
            SBAppend(sb, "Refresh", info.Refresh);
            SBAppend(sb, "Style", info.Style);
            SBAppend(sb, "Type", info.Type);
            SBAppend(sb, "UnitId", info.UnitId);
            SBAppend(sb, "Width", info.Width.ToString());
            return sb.ToString();
        }

        static AdSettingsInfo ConverStrToAdSettingsInfo(string settingStr)
        {
            AdSettingsInfo info = new AdSettingsInfo();
            if (!string.IsNullOrEmpty(settingStr))
            {
                try
                {
                    string[] datas = settingStr.Split(new string[] { ConstantStr.GH_SplitStr }, StringSplitOptions.RemoveEmptyEntries);
                    List<string> dataList = new List<string>();
                    foreach (var str in datas)
                    {
                        dataList.Add(str);
                    }
                    //转成info类
                    info.AdID = GetSettingValue(dataList, "AdID");
                    info.AdType = GetSettingValue(dataList, "AdType");
                    info.AdUpdateTime = GetSettingValue(dataList, "AdUpdateTime");
                    info.AppActivityUrl = GetSettingValue(dataList, "AppActivityUrl");
                    info.Appear = GetSettingValue(dataList, "Appear");
                    info.AppId = GetSettingValue(dataList, "AppId");
                    info.ClikUrl = GetSettingValue(dataList, "ClikUrl");
                    info.ClostBtnStyle = GetSettingValue(dataList, "ClostBtnStyle");
                    info.DayActivityUrl = GetSettingValue(dataList, "DayActivityUrl");
                    info.FailUrl = GetSettingValue(dataList, "FailUrl");
                    info.ImpUrl = GetSettingValue(dataList, "ImpUrl");
                    info.Keys = GetSettingValue(dataList, "Keys");
                    info.Refresh = GetSettingValue(dataList, "Refresh");
                    info.Style = GetSettingValue(dataList, "Style");
                    info.Type = GetSettingValue(dataList, "Type");
                    info.UnitId = GetSettingValue(dataList, "UnitId");
                    // Height and Width are handed on as strings to
                    // CommonUtil.SetAdSettingsHightWidth.
                    var height = GetSettingValue(dataList, "Height");
                    var width = GetSettingValue(dataList, "Width");
                    CommonUtil.SetAdSettingsHightWidth(info, height, width);
                    info.IsDebugMode = false;
                    int adtype = 0;
                    // An absent or unparsable value leaves 0, giving (AdType)0.
                    int.TryParse(GetSettingValue(dataList, "PlatformAdType"), out adtype);
                    info.PlatformAdType = (AdType)adtype;
                }
                catch (Exception e)
                {
                    // After an exception, the fields read so far stay set and the rest keep their
                    // initial values.
                    ServerOperationControler.SendErrorInfo(e);
                }
            }
            return info;
        }

        static void SBAppend(StringBuilder sb, string name, string value)
        {
            try
            {
                // Values must not contain GH_SplitStr, since nothing escapes them and reading
                // splits on it; a null value appends nothing and reads back as an empty string.
                sb.Append(ConstantStr.GH_NameTail);
                sb.Append(name);
                sb.Append(ConstantStr.GH_NameTail);
                sb.Append(value);
                sb.Append(ConstantStr.GH_SplitStr);
            }
            catch (Exception e)
            {
                ServerOperationControler.SendErrorInfo(e);
            }
        }

        static string FormatAdSettingsFilePath(int num)
        {
            // For example, slot 3 gives "JaltaVelForder/JaltaVelSettingsFile3.txt".
            return mDicPath + "/" + mBackupAdSettingsFileName + num + ".txt";
        }
    }
}
