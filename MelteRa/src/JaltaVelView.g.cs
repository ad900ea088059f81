// What the phone's build generates from JaltaVelView.xaml: the named fields and InitializeComponent.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;

namespace MelteRa
{
    public partial class JaltaVelView
    {
        internal Grid LayoutRoot;
        internal Popup X_ExplorerPop;
        internal WebBrowser X_InAppExplorer;
        internal Grid X_AdsContainer;
        internal Popup X_CloseBtnPop;
        internal ToggleButton X_CloseBtn;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/MelteRa;component/JaltaVelView.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            X_ExplorerPop = (Popup)FindName("X_ExplorerPop");
            X_InAppExplorer = (WebBrowser)FindName("X_InAppExplorer");
            X_AdsContainer = (Grid)FindName("X_AdsContainer");
            X_CloseBtnPop = (Popup)FindName("X_CloseBtnPop");
            X_CloseBtn = (ToggleButton)FindName("X_CloseBtn");
        }
    }
}
