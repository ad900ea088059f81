/*
 * The page links the application bar to the view models through the MvvmLight messenger. Each
 * button click sends an ApplicationBarButtons value, which the active code view model acts on.
 * View models send back an ApplicationBarStatus, which enables or disables the buttons. The page
 * binds to the shared App.ViewModel and opens a saved code in two cases: when it is navigated to
 * with an id in the query string, as pinned tiles do, or when a code is picked from the history
 * list. It can also clear the whole history after the user confirms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using GalaSoft.MvvmLight.Messaging;
using QRCoder.ViewModel;
using Microsoft.Xna.Framework.Media;
using System.Windows.Input;

namespace QRCoder
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Sent as a message on each application bar click; every registered QrViewModel receives
        /// it but acts only while Active.
        /// </summary>
        public enum ApplicationBarButtons
        {
            Pin, Save, Delete, New, Hub
        }
        /// <summary>
        /// Message naming which bar buttons should be enabled, sent by whichever view model owns
        /// the current state.
        /// </summary>
        public class ApplicationBarStatus
        {
            public bool Pin { get; set; }
            public bool Save { get; set; }
            public bool Delete { get; set; }
            public bool New { get; set; }
            public bool SaveToHub { get; set; }
        }

        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // Status messages from any sender reach HideButton, including MainViewModel when the
            // history pivot is chosen.
            Messenger.Default.Register<ApplicationBarStatus>(this, HideButton);

            DataContext = App.ViewModel;
            
            // Goes through thisVm, so DataContext must be set first; because the setter ignores
            // unchanged values and starts at 0, this only has an effect if the shared view model
            // was left on another pivot.
            thisVm.SelectedPivotIndex = 0;
        }

        /// <summary>
        /// Maps status fields to buttons by position, so the bar's buttons must be ordered Pin,
        /// Save, Delete, New, with the hub save as the first menu item.
        /// </summary>
        private void HideButton(ApplicationBarStatus status)
        {
            var button = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            button.IsEnabled = status.Pin;

            var button2 = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            button2.IsEnabled = status.Save;

            var button3 = ApplicationBar.Buttons[2] as ApplicationBarIconButton;
            button3.IsEnabled = status.Delete;

            var button4 = ApplicationBar.Buttons[3] as ApplicationBarIconButton;
            button4.IsEnabled = status.New;

            var menuItem1 = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            menuItem1.IsEnabled = status.SaveToHub;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (this.NavigationContext.QueryString.ContainsKey("id"))
            {
                thisVm.FindCodeFromId(NavigationContext.QueryString["id"]);
                // Clearing the id keeps a later navigation back to this page from reopening the
                // same code.
                NavigationContext.QueryString.Clear();
            }
            base.OnNavigatedTo(e);


        }

        private MainViewModel thisVm
        {
            get
            {
                return this.DataContext as MainViewModel;
            }
        }
        
        private void Pin_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send(ApplicationBarButtons.Pin);
        }
        private void Save_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send(ApplicationBarButtons.Save);
        }
        private void Delete_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send(ApplicationBarButtons.Delete);
        }
        private void New_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send(ApplicationBarButtons.New);
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection also changes to null when it is cleared, which must not trigger a lookup.
            if (MainListBox.SelectedItem != null)
            {
                thisVm.FindCodeFromId((MainListBox.SelectedItem as QrViewModelList).id);
            }
        }

        private void Url_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Removes every occurrence of the scheme as the user types; setting Text raises this
            // handler again, but the second pass has nothing left to remove.
            Url.Text = Url.Text.Replace("http://", "");
        }

        private void Hub_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send(ApplicationBarButtons.Hub);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Taking focus away from the text box on Enter ends editing and hides the
                // keyboard.
                Focus();
            }
        }

        private void PivotItem_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {

        }

        private void ClearHistory_Click(object sender, EventArgs e)
        {
            // Only the in-memory history is emptied here; the stored file changes when SaveData
            // next runs.
            if (MessageBox.Show("所有已保存的二维码都将丢失!", "你确定吗?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                thisVm.Clear();
            }
        }
    }
}
