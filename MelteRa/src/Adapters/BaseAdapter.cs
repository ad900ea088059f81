/*
 * Base for ad-platform adapters: InitMembers stores the ids, the owning JaltaVelView and the
 * settings, and subclasses build a view in GetAdView. Load success, failure, clicks and fullscreen
 * changes go through protected helpers that forward to the parent, passing this adapter so the
 * parent knows which one fired. Mouse handlers detect clicks on platforms that raise no click
 * event themselves.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace MelteRa.Adapters
{
    /// <summary>
    /// 各个广告平台的基础类
    /// </summary>
    abstract class BaseAdapter
    {
        protected string adUnitId;
        protected string applicationId;
        protected JaltaVelView mParent;
        public bool isMoveOver = false;
        protected bool IsDebugMode;
        internal AdSettingsInfo AdSettings;
        protected bool IsClicked = false; //广告是否被点击

        #region 基础方法

        internal UIElement AdView;
        internal abstract UIElement GetAdView();
        /// <summary>
        /// Must run before GetAdView, since subclasses read these fields there; adSettings must not
        /// be null because its IsDebugMode is read directly.
        /// </summary>
        internal void InitMembers(string appId, string unitId,JaltaVelView parent,AdSettingsInfo adSettings)
        {
            adUnitId=unitId;
            applicationId = appId;
            mParent = parent;
            IsDebugMode = adSettings.IsDebugMode;
            AdSettings = adSettings;
        }

        internal virtual void SetManualRefreshAdVisible(){}
        internal virtual void NewAd(){}


        /// <summary>
        /// 点击接听
        /// </summary>
        /// <param name="adview"></param>
        protected void AdviewClickListener(UIElement adview)
        {
            // A null view gets no handlers, so no clicks are detected for it.
            if (adview != null)
            {
                 //处理第三方平台不返回点击消息的情况
                adview.MouseLeftButtonDown += new MouseButtonEventHandler(adView_MouseLeftButtonDown);
                adview.MouseLeftButtonUp += new MouseButtonEventHandler(adView_MouseLeftButtonUp);
            }
        }

        void adView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press followed by a release counts, and the flag is cleared afterwards, so
            // each press yields at most one click. IsClicked is set for every platform, but
            // AdClick reaches the parent only for types in CommonUtil.BaseAdapterAdClickList.
            if (isMoveOver)
            {
                IsClicked = true;
                if (CommonUtil.BaseAdapterAdClickList.Contains(AdSettings.PlatformAdType))
                {
                    AdClick();
                }
                isMoveOver = false;
            }
        }

        void adView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMoveOver = true;
        }
        #endregion

        #region 自有代码结合区,调用自有工具类的代码写在该区

        protected void AdSuccess()
        {
            mParent.AdSuccess(this);
        }

        protected void AdFailure()
        {
            mParent.AdFailure(this);
        }

        protected void AdClick()
        {
            mParent.AdClickEvent(this);
        }

        protected void AdFullscreenOpend()
        {
            mParent.AdFullscreenOpend(this);
        }

        protected void AdFullscreenClosed()
        {
            mParent.AdFullscreenClosed(this);
        }
        #endregion
    }
}
