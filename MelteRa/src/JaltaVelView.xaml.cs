/*
 * Fetches an ad configuration over HTTP, reads it from the response headers, and shows either a
 * third-party platform ad through an adapter or an HTML ad inside X_AdsContainer. Control runs
 * from Loaded to GetAd, GetAdCallback and SetAd, then to ShowPlatFormAd or ShowHtmlAd, and finally
 * to AddAdapter. The adapter later reports back through AdSuccess, AdFailure, AdClickEvent and the
 * fullscreen methods. A one-shot timer drives refresh: TimerTick reads the mIsAdSuccessHandled,
 * mIsFailureHandled and mIsPreviousTypeNoAd flags to decide between a fresh request and a failure.
 * Failures chain to the server's FailUrl, and ten of them in a row switch to a 60-second wait.
 * HTTP callbacks and timer ticks run off the UI thread while sharing these fields with UI-thread
 * code, so ad views are shown through Dispatcher.BeginInvoke.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Phone.Net.NetworkInformation;
using MelteRa.Adapters;

namespace MelteRa
{
    public partial class JaltaVelView : UserControl
    {
        /// <summary>
        /// 嵌入果合SDK的应用程序唯一标示，在果合网站上申请 
        /// </summary>
        [Description("嵌入果合SDK的应用程序唯一标示，在果合网站上申请")]
        public string AdUnitId
        {
            // Reads go through the dependency property, but the requests use mAdUnitId, which
            // OnValueChanged updates on every change of this property.
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }

        /// <summary>
        /// 自主广告用到，自定义的投放目标（可以为空） 
        /// </summary>
        [Description("自主广告用到，自定义的投放目标（可以为空）")]
        public List<string> CustomerKeys;

        /// <summary>
        /// 广告点击事件
        /// </summary>
        [Description("广告点击事件")]
        public event EventHandler<DescriptionEventArgs> JaltaVelClick;

        /// <summary>
        /// 广告展示成功事件 
        /// </summary>
        [Description("广告展示成功事件")]
        public event EventHandler<DescriptionEventArgs> JaltaVelSuccess;

        /// <summary>
        /// 广告展示失败事件 
        /// </summary>
        [Description("广告展示失败事件")]
        public event EventHandler<DescriptionEventArgs> JaltaVelFailure;

        /// <summary>
        /// 广告点击后全屏广告展开事件 
        /// </summary>
        [Description("广告点击后全屏广告展开事件")]
        public event EventHandler<DescriptionEventArgs> JaltaVelFullscreenOpend;

        /// <summary>
        /// 广告点击后全屏广告关闭事件 
        /// </summary>
        [Description("广告点击后全屏广告关闭事件")]
        public event EventHandler<DescriptionEventArgs> JaltaVelFullscreenClosed;

        /// <summary>
        /// 广告关闭事件，点击广告关闭按钮触发 
        /// </summary>
        [Description("广告关闭事件，点击广告关闭按钮触发")]
        public event EventHandler<System.EventArgs> JaltaVelClosed;

        /// <summary>
        /// The default is an empty string and the callback only fires on a change, so until
        /// AdUnitId is set to something else mAdUnitId stays null and GetAd reports a failure
        /// instead of requesting.
        /// </summary>
        private static readonly DependencyProperty AdUnitIdProperty =
            DependencyProperty.Register("AdUnitId", typeof(string),
            typeof(JaltaVelView), new PropertyMetadata(""/*默认值*/
            , new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// Makes the first ad request and the app-open statistics request happen on the first
        /// Loaded only; later Loaded events just resume the timer.
        /// </summary>
        private bool _HasLoaded = false;
        private Timer mReloadAdTimer;
        /// <summary>
        /// Refresh period in seconds. It starts at 30, can be lowered or raised by server headers
        /// (values under 5 are ignored), and is forced to 60 after ten failures in a row.
        /// </summary>
        private int mRefreshTime;
        private TimerCallback TimerDelegate;
        /// <summary>
        /// Limits SendStatInfo to one run per control instance, whichever response comes first.
        /// </summary>
        private bool HasSendStatInfo = false;
        private AdSettingsInfo mAdSettingsInfo;
        /// <summary>
        /// Set by AdSuccessEvent and cleared at the start of each ad response, so TimerTick judges
        /// only the current round.
        /// </summary>
        private bool mIsAdSuccessHandled = false;
        private bool mIsTimerOn = false;
        /// <summary>
        /// Makes AdFailureEvent act once per request round; only GetAdCallback clears it again.
        /// </summary>
        private bool mIsFailureHandled = false;
        /// <summary>
        /// Set only by AdSuccessEvent; until some ad has succeeded, clicks are neither counted nor
        /// tracked.
        /// </summary>
        private bool mIsClickValidate = false;
        /// <summary>
        /// Set after a no-ad answer, a parse error or the tenth failure; TimerTick consumes it and
        /// clears it.
        /// </summary>
        private bool mIsPreviousTypeNoAd = false;
        /// <summary>
        /// The adapter most recently passed to AddAdapter; adapters reporting success or failure
        /// are compared against it.
        /// </summary>
        private BaseAdapter mCurrentAdapter;
        /// <summary>
        /// Session id taken from the body of the app-open response; end-of-use statistics are sent
        /// only once it is present.
        /// </summary>
        private string mSid;
        private int mClickCount = 0;
        /// <summary>
        /// Impressions and clicks are totals for the life of the control; every unload sends the
        /// totals so far.
        /// </summary>
        private int mImpressionCout = 0;

        private string mAdUnitId;//应用id
        /// <summary>
        /// Counts failures since the last success. AdSuccessEvent resets it, and so does reaching
        /// 10.
        /// </summary>
        private int FailureCount;

        /// <summary>
        /// Copies the new value into mAdUnitId, so whatever is set in XAML or code before Loaded is
        /// what the first request uses.
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            JaltaVelView view = o as JaltaVelView;
            if (view != null)
            {
                view.mAdUnitId = e.NewValue.ToString();
            }
        }

        public JaltaVelView()
        {
            Init();
        }

        /// <summary>
        /// Assigning AdUnitId before Init fires OnValueChanged, so mAdUnitId is already filled when
        /// Loaded triggers the first request.
        /// </summary>
        public JaltaVelView(string id)
        {
            this.AdUnitId = id;
            Init();
        }

        /// <summary>
        /// Device and network information is gathered on a background worker that is started first.
        /// Nothing here waits for it; the ad request itself is deferred until Loaded.
        /// </summary>
        private void Init()
        {
            StartBackgroundWorker();
            TimerDelegate = new TimerCallback(TimerTick);
            mRefreshTime = 30;
            mAdSettingsInfo = new AdSettingsInfo();
            InitializeComponent();
            CommonUtil.InitSettingsInfo();
            this.Loaded += new RoutedEventHandler(JaltaVelView_Loaded);
            this.Unloaded += new RoutedEventHandler(JaltaVelView_Unloaded);
        }

        #region 启动线程初始化一些对象
        /// <summary>
        /// 启动线程
        /// </summary>
        private void StartBackgroundWorker()
        {
            // No completion handler is attached; the worker only fills CommonUtil state that later
            // URL builders can read.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 初始化设备一些信息和网络信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            CommonUtil.InitDeviceInfo();
            CommonUtil.InitNetworkType();
        }
        #endregion

        #region 统计部分
        /// <summary>
        /// 广告视图不再显示时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void JaltaVelView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The refresh is paused while the control is not shown; Loaded starts it again.
            if (mIsTimerOn) mReloadAdTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // Runs on every unload, not just the last one, and sends nothing while no session id
            // has arrived.
            SendAppEndInfo();
        }

        /// <summary>
        /// 广告视图载入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void JaltaVelView_Loaded(object sender, RoutedEventArgs e)
        {
            // Inside the designer no network requests are made and the timer is never started.
            if (System.ComponentModel.DesignerProperties.IsInDesignTool) return;
            // Unloaded stops the timer without clearing mIsTimerOn, so on a later Loaded this
            // branch builds a new timer, and the wait starts again at the full mRefreshTime.
            if (!_HasLoaded)
            {
                _HasLoaded = true;
                GetAd();
                GetStatAppOpenId();
            }
            else if (mIsTimerOn)
            {
                StartTimer();
            }
        }

        private void GetStatAppOpenId()
        {//统计应用开始使用时发出的请求
            // If building the request throws, the exception is swallowed and mSid stays null, so
            // SendAppEndInfo will not report this session.
            try
            {
                string url = CommonUtil.FormAdStatAppOpenUrl(mAdUnitId);
                UriBuilder b = new UriBuilder(url);

                HttpWebRequest request = WebRequest.Create(b.Uri) as HttpWebRequest;
                request.BeginGetResponse(new AsyncCallback(HandleStatAppOpenResponse), request);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Runs on a background thread. The whole response body becomes the session id; any failure
        /// leaves mSid as it was.
        /// </summary>
        private void HandleStatAppOpenResponse(IAsyncResult asyncResult)
        {
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            try
            {
                HttpWebResponse res = request.EndGetResponse(asyncResult) as HttpWebResponse;
                using (var responseStream = res.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream))
                    {
                        mSid = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        private void SendAppEndInfo()
        {//统计应用使用结束发出的请求
            if (!string.IsNullOrEmpty(mSid))
            {
                string url = CommonUtil.FormAdStatAppEndUrl(mAdUnitId, mSid, mImpressionCout, mClickCount);
                ServerOperationControler.SendTrackInfoToServer(url);
            }
        }

        private void SendStatInfo(AdSettingsInfo info)
        {//统计展示信息。在第一次广告更新为有广告的时候
            // The flag is set before the try block, so a throw inside it does not cause another
            // attempt on the next response.
            if (HasSendStatInfo) return;

            HasSendStatInfo = true;

            try
            {
                if (!string.IsNullOrEmpty(info.DayActivityUrl) && CommonUtil.IsSendDayActivit())
                {
                    ServerOperationControler.SendTrackInfoToServer(info.DayActivityUrl);
                }
                // The app-activity URL is sent only while CommonUtil.IsAppFirstUsed is true; the
                // flag is then cleared so it is not sent again while it stays false.
                if (!string.IsNullOrEmpty(info.AppActivityUrl) && CommonUtil.IsAppFirstUsed)
                {
                    ServerOperationControler.SendTrackInfoToServer(info.AppActivityUrl);
                    CommonUtil.IsAppFirstUsed = false;
                }
            }
            catch
            {
                return;
            }
        }
        #endregion

        #region 获取广告
        /// <summary>
        /// 请求广告
        /// </summary>
        internal void GetAd()
        {
            // A missing unit id goes through the normal failure path and therefore also adds to
            // FailureCount.
            if (string.IsNullOrEmpty(mAdUnitId))
            {
                DescriptionEventArgs e = new DescriptionEventArgs(AdType.None, "失败, AdUnitId为空");
                AdFailureEvent(e);
                return;
            }

            // CustomerKeys may be null; it is passed as it is to the URL builder.
            GetAd(CommonUtil.FormAdCallUrl(mAdUnitId, this.CustomerKeys));

        }

        /// <summary>
        /// 请求广告
        /// </summary>
        /// <param name="url"></param>
        internal void GetAd(string url)
        {
            // An empty URL ends the attempt here. After a no-ad answer FailUrl is emptied, so the
            // retry in AdFailureEvent stops at this point.
            if (string.IsNullOrEmpty(url)) return;

            // Records the last requested URL in shared CommonUtil state.
            CommonUtil.CurrentAdUrl = url;

            try
            {
                // A URL that cannot be parsed ends the attempt silently: no failure event is
                // raised and the timer is not touched.
                UriBuilder b = new UriBuilder(url);

                HttpWebRequest request = WebRequest.Create(b.Uri) as HttpWebRequest;
                request.AllowAutoRedirect = true;
                request.BeginGetResponse(new AsyncCallback(GetAdCallback), request);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取广告时触发
        /// </summary>
        /// <param name="result"></param>
        private void GetAdCallback(IAsyncResult result)
        {
            WebResponse res = null;
            try
            {
                // Both flags are cleared before anything else, so a timer tick during this
                // response sees neither success nor failure from the previous round.
                mIsFailureHandled = false;
                mIsAdSuccessHandled = false;

                //获取response对象
                res = (result.AsyncState as HttpWebRequest).EndGetResponse(result);
                // The ad settings come from custom response headers, not from the body.
                mAdSettingsInfo = CommonUtil.GetAdSettingsInfo(res.Headers);
                SendStatInfo(mAdSettingsInfo);

                //如果AdType为空或者为“-1”，则无广告，显示失败界面
                if (string.IsNullOrEmpty(mAdSettingsInfo.AdType)
                    || "-1".Equals(mAdSettingsInfo.AdType))
                {
                    mIsPreviousTypeNoAd = true;
                    DescriptionEventArgs args = new DescriptionEventArgs
                        (AdType.None, "失败：请求广告完毕，没有广告");
                    // Emptying FailUrl before AdFailureEvent makes its GetAd(FailUrl) return at
                    // once, so a no-ad answer does not chain into another request.
                    mAdSettingsInfo.FailUrl = string.Empty;
                    AdFailureEvent(args);
                    // The G-RetryTime header can change the period. For example, "15" with a
                    // current 30 gives a tick after 15000 ms, while "3" is ignored and the tick
                    // still comes after 30000 ms.
                    SetTimerRefreshTime(res.Headers["G-RetryTime"]);
                    StartTimer();
                    return;
                }
                //解析response自定义header，为mAdSettingsInfo赋值。开始加载广告
                StorageUtil.UpdateAdSettings(mAdSettingsInfo);
                // The settings are stored before showing the ad, so SetAdWhenServerDown can reuse
                // them when a later request fails at the network level.
                SetAd();
            }
            catch (WebException)
            {
                // A WebException covers network failures and HTTP error statuses; the last stored
                // settings are then shown as if the server had returned them.
                SetAdWhenServerDown();
            }
            catch (Exception)
            {
                // Any other error, for example while reading the headers, is treated like a no-ad
                // answer; the timer restarts with the current mRefreshTime.
                mIsPreviousTypeNoAd = true;
                DescriptionEventArgs exArgs = new DescriptionEventArgs
                    (AdType.None, "失败：请求广告完毕，SDK解析出现异常");
                mAdSettingsInfo.FailUrl = string.Empty;
                AdFailureEvent(exArgs);

                StartTimer();
            }
            finally
            {
                // The response is closed on every path, including early returns and errors.
                if (res != null) res.Close();
            }
        }

        /// <summary>
        /// 当果合的服务器出现问题时，使用客户端的广告配置信息
        /// </summary>
        private void SetAdWhenServerDown()
        {
            // Uses settings saved by an earlier successful response through
            // StorageUtil.UpdateAdSettings.
            mAdSettingsInfo = StorageUtil.GetAdSettings();
            SetAd();
        }

        /// <summary>
        /// 设置广告
        /// </summary>
        private void SetAd()
        {
            //加载平台广告
            if ("1".Equals(mAdSettingsInfo.AdType))
            {
                // SetAd is reached from web callbacks, so building and adding the ad view is sent
                // to the UI thread.
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        ShowPlatFormAd(mAdSettingsInfo);
                    }
                    catch { }
                });
            }
            else if (NetworkInterface.NetworkInterfaceType != NetworkInterfaceType.None)//加载Html广告
            {
                // With no network an HTML ad is not started; the timer below is still set, so the
                // next tick asks again.
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        ShowHtmlAd();
                    }
                    catch { }
                });
            }

            try
            {
                // The refresh timer is set on the calling thread right away, before the dispatched
                // ad view is shown, so the refresh period starts counting from the response.
                SetRefreshTimer(mAdSettingsInfo);
            }
            catch { }
        }

        /// <summary>
        /// 加载html广告
        /// </summary>
        private void ShowHtmlAd()
        {
            BaseAdapter adapter = new HtmlAdAdapter();
            //厂商id赋值为空，广告单元id赋值为应用id
            AddAdapter(adapter, string.Empty, this.mAdUnitId);
        }

        /// <summary>
        /// 显示平台广告
        /// </summary>
        /// <param name="settingsInfo"></param>
        private void ShowPlatFormAd(AdSettingsInfo settingsInfo)
        {
            // Missing Type or Keys returns without a failure event; the next TimerTick then finds
            // no success and reports the failure.
            if (string.IsNullOrEmpty(settingsInfo.Type)
                || string.IsNullOrEmpty(settingsInfo.Keys)) return;

            BaseAdapter adAdapter = GetAdapter(settingsInfo.PlatformAdType);  //实例化广告平台adapter

            // A null adapter means the platform SDK is absent or its adapter could not be built;
            // this is reported as a failure for that platform.
            if (adAdapter == null)
            {
                DescriptionEventArgs args = new DescriptionEventArgs
                    (settingsInfo.PlatformAdType, "失败：加载广告平台" + settingsInfo.PlatformAdType + "时出现异常");
                AdFailureEvent(args);
                return;
            }
            AddAdapter(adAdapter, settingsInfo.AppId, settingsInfo.UnitId);
        }

        /// <summary>
        /// 获取广告平台对应的适配器
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private BaseAdapter GetAdapter(AdType type)
        {
            // Loading the SDK assembly first tests whether it is present. If the load or the
            // adapter constructor throws, the adapter stays null. Platform types without a case
            // also return null.
            BaseAdapter adapter = null;

            switch (type)
            {
                case AdType.SmartAd:
                    try
                    {
                        Assembly.Load("SmartMad.Ads.WindowsPhone7");
                        adapter = new SmartMadAdapter();
                    }
                    catch { }
                    break;

                case AdType.AirAd:
                    try
                    {
                        Assembly.Load("Mt.airAD.WindowsPhone");
                        adapter = new AirAdAdapter();
                    }
                    catch { System.Console.WriteLine("添加AirAd广告时出错，未引用AirAd广告SDK"); }
                    break;

                default:
                    break;
            }

            return adapter;
        }

        /// <summary>
        /// 添加并显示广告
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="appId"></param>
        /// <param name="unitId"></param>
        private void AddAdapter(BaseAdapter adapter, string appId, string unitId)
        {
            // A null adapter does nothing.
            if (adapter != null)
            {
                // The adapter receives this view and the current settings, which lets it call back
                // AdSuccess, AdFailure and the other internal methods.
                adapter.InitMembers(appId, unitId, this, mAdSettingsInfo);
                UIElement innerAdView = adapter.GetAdView();

                #region 解决广告有时不显示的问题
                // mCurrentAdapter is set before NewAd, so callbacks raised during NewAd are
                // compared against the new adapter. It is set even when the view turns out to be
                // null.
                mCurrentAdapter = adapter;
                if (innerAdView != null)
                {
                    // The new view is appended after any older one, which stays visible until
                    // AdSuccess removes it. A view that is already a child is not added twice.
                    if (!X_AdsContainer.Children.Contains(innerAdView))
                    {
                        adapter.SetManualRefreshAdVisible();
                        X_AdsContainer.Children.Add(innerAdView);
                    }
                    try
                    {
                        // Errors from NewAd are swallowed; the round then ends through an adapter
                        // callback or the next TimerTick.
                        adapter.NewAd();
                    }
                    catch { }
                }
                else
                {
                    // With no view to show, the round fails right away and carries the adapter's
                    // platform type.
                    var type = adapter.AdSettings.PlatformAdType;
                    DescriptionEventArgs args = new DescriptionEventArgs
                        (type, "失败：获取广告平台" + type + "的adview时出现异常， adview为null");
                    AdFailureEvent(args);
                }
                #endregion
            }
        }
        #endregion

        #region 广告成功失败逻辑处理
        internal void AdSuccess(BaseAdapter adapter)
        {
            // Cleanup only happens when the success comes from the adapter AddAdapter stored last,
            // or from one with the same settings AdType. Otherwise older views are left in the
            // container.
            if (IsSameAdPlatForm(adapter))        //如果新添加的广告是同一个广告平台则移除之前的,
            {
                RemovePreviousAdPlat(adapter);
                // Sizing runs before AdSuccessEvent because ResetStyle in that method reads the
                // Width and Height written here.
                ResetActualHeightWidth(this.X_AdsContainer, adapter.AdSettings);
            }
            AdSuccessEvent(adapter.AdSettings);
        }

        /// <summary>
        /// Keeps only the succeeding adapter's AdView. After RemoveAt the index steps back so the
        /// next child, now shifted into slot i, is checked. With children [A, B, C] and C kept: A
        /// is removed, then B, and C is skipped.
        /// </summary>
        private void RemovePreviousAdPlat(BaseAdapter adapter)
        {
            try
            {
                if (X_AdsContainer.Children.Count <= 1) return;

                for (int i = 0; i < X_AdsContainer.Children.Count; i++)
                {
                    if (X_AdsContainer.Children[i].Equals(adapter.AdView))
                    {
                        continue;
                    }
                    else
                    {
                        X_AdsContainer.Children.RemoveAt(i);
                        i--;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 判断添加的广告是不是同一个广告平台
        /// </summary>
        /// <param name="adapter"></param>
        /// <returns></returns>
        private bool IsSameAdPlatForm(BaseAdapter adapter)
        {
            // Returns true for the same adapter, or for one whose settings AdType string matches.
            // An exception while reading AdSettings counts as a different platform.
            if (mCurrentAdapter != null && adapter != null)
            {
                try
                {
                    if (mCurrentAdapter.Equals(adapter)) return true;
                    if (mCurrentAdapter.AdSettings.AdType == adapter.AdSettings.AdType)
                        return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// 重新给AdView设置合适的HeightWidth属性
        /// </summary>
        /// <param name="container"></param>
        /// <param name="info"></param>
        private void ResetActualHeightWidth(Grid container, AdSettingsInfo info)
        {
            // Measures the newest child, the last in the container. If it has no size yet,
            // CommonUtil supplies one per platform. A last child that is not a Control throws, and
            // the exception is swallowed.
            try
            {
                int count = X_AdsContainer.Children.Count;
                if (count > 0)
                {
                    double actualHeight = (container.Children[count - 1] as Control).ActualHeight;
                    double actualWidth = (container.Children[count - 1] as Control).ActualWidth;
                    if (actualHeight > 0 && actualWidth > 0)
                    {
                        info.Height = actualHeight;
                        info.Width = actualWidth;
                    }
                    else
                    {
                        CommonUtil.SetActuralHightWidthByPlayForm(info);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 成功触发
        /// </summary>
        private void AdSuccessEvent(AdSettingsInfo settingsInfo)
        {
            try
            {
                // The flags are set before the calls that may throw, so even when tracking or
                // styling fails, TimerTick still treats this round as a success.
                FailureCount = 0;
                mIsClickValidate = true;
                mIsAdSuccessHandled = true;
                ResetStyle(settingsInfo);
                mImpressionCout++;

                // Each impression is tracked with the ImpUrl of the succeeding ad's own settings.
                ServerOperationControler.SendTrackInfoToServer(settingsInfo.ImpUrl);
                if (JaltaVelSuccess != null)
                {
                    var type = settingsInfo.PlatformAdType;
                    DescriptionEventArgs args = new DescriptionEventArgs(type, type + " 成功");
                    JaltaVelSuccess(this, args);
                }
            }
            catch { }
        }

        /// <summary>
        /// 广告点击事件 
        /// </summary>
        internal void AdClickEvent(BaseAdapter adapter)
        {
            // Clicks count only after some ad has succeeded and while the container holds a view;
            // the close button empties the container, so clicks stop counting after that.
            if (mIsClickValidate && X_AdsContainer.Children.Count > 0)
            {
                mClickCount++;
                ServerOperationControler.SendTrackInfoToServer(adapter.AdSettings.ClikUrl);
                if (JaltaVelClick != null)
                {
                    var type = GetAdType(adapter);
                    DescriptionEventArgs args = new DescriptionEventArgs(type, type + " 点击");
                    JaltaVelClick(this, args);
                }
            }
        }

        /// <summary>
        /// 广告展示失败
        /// </summary>
        /// <param name="adapter"></param>
        internal void AdFailure(BaseAdapter adapter)
        {
            // When the current adapter fails and an older view is still present, the newest view,
            // which is the failing one, is removed and the older ad stays visible.
            if (mCurrentAdapter != null && mCurrentAdapter.Equals(adapter))
            {
                int count = X_AdsContainer.Children.Count;
                if (count > 1) X_AdsContainer.Children.RemoveAt(count - 1);
            }

            var type = GetAdType(adapter);
            DescriptionEventArgs args = new DescriptionEventArgs
                (type, type + " 失败");
            AdFailureEvent(args);
        }

        /// <summary>
        /// 失败触发
        /// </summary>
        /// <param name="args"></param>
        internal void AdFailureEvent(DescriptionEventArgs args)
        {
            // Every call adds to FailureCount, but the rest runs only for the first failure of a
            // round. Below ten the FailUrl is requested at once. At the tenth, the timer waits 60
            // s (60000 ms) instead, and that period stays until a server value replaces it.
            FailureCount++;

            if (!mIsFailureHandled)
            {
                mIsFailureHandled = true;

                RemoveFaliedAdView();

                if (FailureCount >= 10)
                {
                    mIsPreviousTypeNoAd = true;
                    FailureCount = 0;
                    mRefreshTime = 60;
                    StartTimer();
                }
                else if (mAdSettingsInfo != null)
                {
                    GetAd(mAdSettingsInfo.FailUrl);
                }

                // The public failure event is raised after the retry or the timer has been
                // started, on whatever thread called this method.
                if (this.JaltaVelFailure != null)
                {
                    this.JaltaVelFailure(this, args);
                }
            }
        }

        /// <summary>
        /// 移除加载失败的广告视图
        /// </summary>
        private void RemoveFaliedAdView()
        {
            // Dispatched because AdFailureEvent is also called from web callbacks and timer
            // threads. At least one child always stays, so the previous ad remains visible.
            Dispatcher.BeginInvoke(() =>
            {
                if (X_AdsContainer.Children.Count > 1)
                    X_AdsContainer.Children.RemoveAt(X_AdsContainer.Children.Count - 1);
            });
        }

        /// <summary>
        /// Fullscreen滚出
        /// </summary>
        /// <param name="adapter"></param>
        internal void AdFullscreenOpend(BaseAdapter adapter)
        {
            // While the full-screen ad is open the timer is stopped, so no refresh replaces the ad
            // underneath.
            StopTimer();
            var type = GetAdType(adapter);
            DescriptionEventArgs args = new DescriptionEventArgs(type, type + " 点击后全屏展开");
            if (JaltaVelFullscreenOpend != null) JaltaVelFullscreenOpend(this, args);
        }

        /// <summary>
        /// Fullscreen滚回
        /// </summary>
        /// <param name="adapter"></param>
        internal void AdFullscreenClosed(BaseAdapter adapter)
        {
            // A new request is sent right away; that response's SetAd or no-ad path starts the
            // timer again.
            GetAd();
            var type = GetAdType(adapter);
            DescriptionEventArgs args = new DescriptionEventArgs(type, type + " 全屏关闭");
            if (JaltaVelFullscreenClosed != null) JaltaVelFullscreenClosed(this, args);
        }

        /// <summary>
        /// Returns AdType.None when the adapter or its settings are null, since the exception is
        /// caught.
        /// </summary>
        private AdType GetAdType(BaseAdapter adapter)
        {
            try
            {
                return adapter.AdSettings.PlatformAdType;
            }
            catch { }

            return AdType.None;
        }

        /// <summary>
        /// 广告关闭按钮有效
        /// </summary>
        private void AdClosedEvent()
        {
            // Listeners get this view as sender and null as the event arguments.
            if (this.JaltaVelClosed != null) JaltaVelClosed(this, null);
        }

        #endregion

        #region 关闭按钮点击
        /// <summary>
        /// 点击关闭按钮时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void X_CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer clears mIsTimerOn, so a later Loaded will not resume refreshing;
            // only another GetAd, such as the one after a full-screen close, requests ads again.
            X_AdsContainer.Children.Clear();
            X_CloseBtn.Visibility = Visibility.Collapsed;
            StopTimer();
            AdClosedEvent();
        }
        #endregion

        #region 样式设置

        //重置样式
        void ResetStyle(AdSettingsInfo settingsInfo)
        {
            //设置关闭按钮样式
            this.SetColseBtnStyle(settingsInfo.ClostBtnStyle);

            //设置广告位宽高
            CommonUtil.SetContainerStyle(this.LayoutRoot, settingsInfo.Width, settingsInfo.Height);
            // The outer layout and the ad container are both sized to the Width and Height from
            // the settings, which may have been overwritten with measured values.
            CommonUtil.SetContainerStyle(this.X_AdsContainer, settingsInfo.Width, settingsInfo.Height);
        }

        //按照样式设置关闭按钮
        void SetColseBtnStyle(string style)
        {
            // "0" closes the close-button popup, while "1" and "2" open it with different offsets
            // above the ad. Any other value leaves the popup as it is.
            switch (style)
            {
                case "0":
                    X_CloseBtnPop.IsOpen = false;
                    break;
                case "1":
                    X_CloseBtnPop.IsOpen = true;
                    X_CloseBtnPop.Margin = new Thickness(0, -12, 10, 0);
                    break;
                case "2":
                    X_CloseBtnPop.IsOpen = true;
                    X_CloseBtnPop.Margin = new Thickness(0, -22, 0, 0);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region 定时器部分
        /// <summary>
        /// 定时刷新，如果广告条在广告更新周期结束时没有调用成功广告，则调用Html广告
        /// </summary>
        /// <param name="sender"></param>
        private void TimerTick(object sender)
        {
            // Runs on a thread-pool thread. StopTimer first disposes this timer and clears
            // mIsTimerOn, so every later StartTimer builds a fresh timer.
            StopTimer();

            // After a no-ad answer or a parse error there is no adapter to judge, and after a
            // failure already handled nothing is left to follow, so the next tick simply asks again
            // and clears the flag.
            if (mIsPreviousTypeNoAd || mIsFailureHandled)
            {
                GetAd();
                mIsPreviousTypeNoAd = false;
                return;
            }

            // The round succeeded, so this is an ordinary refresh.
            if (mIsAdSuccessHandled)
            {
                GetAd();
                return;
            }
            //失败
            AdType type = AdType.None;
            // Neither success nor failure was reported within the period. This is treated as a
            // failure of the current adapter's platform, which either chains to FailUrl or, at the
            // tenth failure, waits 60 seconds.
            try
            {
                if (mCurrentAdapter != null)
                {
                    type = mCurrentAdapter.AdSettings.PlatformAdType;
                }
            }
            catch { }
            DescriptionEventArgs args = new DescriptionEventArgs
                        (type, "失败：TimerTick ，本次展示没调用广告成功事件。广告平台为：" + type + "，重新请求广告。");
            AdFailureEvent(args);
        }

        /// <summary>
        /// 设置刷新定时器
        /// </summary>
        /// <param name="settingsInfo"></param>
        private void SetRefreshTimer(AdSettingsInfo settingsInfo)
        {
            // Both values are read from the settings' Refresh string. When refresh_type is
            // missing, refresh stays on. "0" stops the timer, and then nothing refreshes until
            // another GetAd call.
            string allowRefresh = CommonUtil.GetStyleProperty(settingsInfo.Refresh, "refresh_type", 2, ',');
            if (string.IsNullOrEmpty(allowRefresh)) allowRefresh = "1";

            if ("0".Equals(allowRefresh))
            {
                if (mIsTimerOn) StopTimer();
            }
            else
            {
                string refreshtime = CommonUtil.GetStyleProperty(settingsInfo.Refresh, "time", 2, '}');
                SetTimerRefreshTime(refreshtime);

                StartTimer();
            }
        }

        /// <summary>
        /// 开启定时器
        /// </summary>
        private void StartTimer()
        {
            // Disposing the previous timer first keeps only one tick pending.
            if (mIsTimerOn) StopTimer();

            mIsTimerOn = true;
            // The timer is one-shot (no period) and fires on a thread-pool thread, so TimerTick
            // and whatever it calls run off the UI thread; a new Timer is built on each start
            // rather than rescheduling the old one. With mRefreshTime 30 the tick fires after
            // 30000 ms.
            mReloadAdTimer = new Timer(TimerDelegate, null, mRefreshTime * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// 停止定时器
        /// </summary>
        internal void StopTimer()
        {
            // Clearing the flag also keeps Unloaded from calling Change on the disposed timer,
            // since that call is guarded by mIsTimerOn.
            mIsTimerOn = false;
            if (mReloadAdTimer != null) mReloadAdTimer.Dispose();
        }

        /// <summary>
        /// 设置定时刷新时间
        /// </summary>
        /// <param name="time"></param>
        private void SetTimerRefreshTime(string time)
        {
            // TryParse writes 0 when parsing fails, so bad text is rejected. For example, "20"
            // with a current 30 sets 20, while "abc", "3" and empty text leave the period
            // unchanged.
            if (!string.IsNullOrEmpty(time))
            {
                int refreshTime = this.mRefreshTime;
                int.TryParse(time, out refreshTime);
                if (refreshTime > 0 && refreshTime != this.mRefreshTime && refreshTime >= 5)
                {
                    this.mRefreshTime = refreshTime;
                }
            }
        }

        #endregion

        #region 广告平台IInAppExplorer的处理，顺便结合一下关闭按钮
        /// <summary>
        /// adapter调用的函数
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        internal void OpenInAppExplorer(Uri uri, double left, double top)
        {
            // The negative margins stretch the popup from this control's position out to a fixed
            // 480 by 800 area. For example, with left 0, top 720 and a 480 by 80 control, the
            // margin is (0, -720, 0, 0).
            double l = -left;
            double t = -top;
            double r = -(480 - left - this.ActualWidth);
            double b = -(800 - top - this.ActualHeight);
            X_ExplorerPop.Margin = new Thickness(l, t, r, b);
            X_InAppExplorer.Navigate(uri);
            X_ExplorerPop.IsOpen = true;
        }

        /// <summary>
        /// adapter调用的函数
        /// </summary>
        internal void CloseInAppExplorer()
        {
            // Only hides the popup; the browser control is not navigated away.
            X_ExplorerPop.IsOpen = false;
        }
        #endregion

    }
}
