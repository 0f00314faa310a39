/*
 * Tests for the shared helpers: passphrase encryption, XML escaping, change notification on the
 * combo box data, marshalling of collection changes to the creating context, and reading back
 * personal settings from storage.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DORDARIA.COMMON;
using Xunit;

namespace DORDARIA.Tests
{
    public class CommonTests
    {
        [Fact]
        public void EncryptedTextDecryptsWithItsPassphraseOnly()
        {
            string encrypted = Util.EncryptString("s3cret", "admin");
            Assert.NotEqual("s3cret", encrypted);
            Assert.Equal("s3cret", Util.DecryptString(encrypted, "admin"));
            // Login tries the user name first and falls back to "" when the value comes back unchanged.
            Assert.Equal(encrypted, Util.DecryptString(encrypted, "other"));
            // Text that was never encrypted comes back unchanged with the empty passphrase, which
            // is what the Login fallback relies on.
            Assert.Equal("plain password", Util.DecryptString("plain password", ""));
        }

        [Fact]
        public void EncodedTextStaysOneXmlValue()
        {
            // Each of the five XML special characters becomes its named entity, so the encoded
            // text can sit inside one element or attribute value.
            Assert.Equal("a&amp;b&lt;c&gt;&quot;d&apos;", Util.EncodeXML("a&b<c>\"d'"));
        }

        [Fact]
        public void SelectedValueRaisesChangeWithoutRunningTheCommand()
        {
            DordariaComboBoxData combo = new DordariaComboBoxData();
            string changed = null, ran = null;
            combo.PropertyChanged += (s, e) => changed = e.PropertyName;
            combo.SelectionChangedCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<string>(v => ran = v);
            // Setting SelectedValue from code should raise PropertyChanged for it, but the test
            // expects the selection command not to run.
            combo.SelectedValue = "3";
            Assert.Equal("SelectedValue", changed);
            Assert.Null(ran);
        }

        [Fact]
        public async Task WorkerChangesReachTheCreatingContext()
        {
            RecordingContext context = new RecordingContext();
            // The context is current only while the collection is constructed; clearing it
            // afterwards shows the collection keeps the context it captured rather than reading
            // the current one.
            SynchronizationContext.SetSynchronizationContext(context);
            ThreadSafeObservableCollection<string> list = new ThreadSafeObservableCollection<string>();
            SynchronizationContext.SetSynchronizationContext(null);
            await Task.Run(() => { list.Clear(); list.Add("ACC_DocDetails"); });
            // Clear and Add each go through Send once, which gives the count of two.
            Assert.Equal(2, context.Sent);
            Assert.Equal(new[] { "ACC_DocDetails" }, list);
        }

        /// <summary>
        /// Runs each sent callback at once on the calling thread, so the list still changes, and
        /// counts the calls.
        /// </summary>
        private class RecordingContext : SynchronizationContext
        {
            public int Sent;
            public override void Send(SendOrPostCallback d, object state)
            {
                Sent++;
                d(state);
            }
        }

        [Fact]
        public void PersonalSettingsAreReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Util.UpdatePersonalize();
            // Resetting PersonalSettings before the second UpdatePersonalize shows the value is
            // read back from storage, not kept from the SetPersonalize call.
            Util.SetPersonalize("NOTIFCONFIG", folder);
            SessionManager.PersonalSettings = new Dictionary<string, string>();
            Util.UpdatePersonalize();
            Assert.Equal(folder, SessionManager.PersonalSettings["NOTIFCONFIG"]);
        }
    }
}
