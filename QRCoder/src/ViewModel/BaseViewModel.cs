/*
 * Shared base for the app's view models, adding nothing to ViewModelBase.
 */
using GalaSoft.MvvmLight;

namespace QRCoder.ViewModel
{
    public class BaseViewModel : ViewModelBase
    {
        public BaseViewModel()
        {
        }
    }
}
