// What the phone's build generates from MainPage.xaml: the named fields and InitializeComponent.
using System;
using System.Windows;
using System.Windows.Controls;

namespace QRCoder
{
    public partial class MainPage
    {
        internal ListBox MainListBox;
        internal TextBox Url;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/QRCoder;component/MainPage.xaml", UriKind.Relative));
            MainListBox = (ListBox)FindName("MainListBox");
            Url = (TextBox)FindName("Url");
        }
    }
}
