/*
 * Starts the app with an empty phone page frame as its root visual.
 */
using System.Windows;
using Microsoft.Phone.Controls;

namespace MelteRa.Example
{
    public class App : Application
    {
        public App()
        {
            RootVisual = new PhoneApplicationFrame();
        }
    }
}
