/*
 * Gives each test a fresh phone: a new data folder named by the PHONE_DATA variable, an emptied
 * isolated store, a reset messenger and no cached app view model. The folder is deleted on
 * Dispose. Tests change process-wide state, so the assembly attribute runs them one at a time.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts on a clean phone: its own data folder, no app storage, no old listeners.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps the folders of different tests apart.
        /// </summary>
        protected readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));

        protected PhoneTest()
        {
            Environment.SetEnvironmentVariable("PHONE_DATA", DataDirectory);
            Messenger.Reset();
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                iso.Remove();
            }
            // The private static viewModel of QRCoder.App is cleared through reflection, because
            // static state would otherwise carry a view model over from an earlier test.
            typeof(QRCoder.App).GetField("viewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            if (Directory.Exists(DataDirectory))
            {
                Directory.Delete(DataDirectory, true);
            }
        }
    }
}
