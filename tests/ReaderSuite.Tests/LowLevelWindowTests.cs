/*
 * Opens the low-level reader's main window through a form harness and checks its starting state.
 * The tab captions and button states are read on the UI thread through harness.Ui, and each
 * control is looked up by field name. Only the Initialise button should be enabled at startup.
 */
using System.Linq;
using System.Windows.Forms;
using LowLevelExample.NET;
using Xunit;

namespace ReaderSuite.Tests
{
    [Collection("ReaderStandIn")]
    public class LowLevelWindowTests
    {
        [Fact]
        public void WindowOpensWithItsTabsAndOnlyInitialiseEnabled()
        {
            using (var harness = new FormHarness<MainForm>(() => new MainForm()))
            {
                TabControl tabs = harness.Field<TabControl>("tabControlMain");
                string[] names = harness.Ui(() => tabs.TabPages.Cast<TabPage>().Select(t => t.Text).ToArray());
                Assert.Contains("Doc Read", names);
                Assert.Contains("RF Data", names);
                Assert.Contains("UHF", names);
                Assert.True(harness.Ui(() => harness.Field<Button>("Initialise").Enabled));
                // Each of these buttons must start disabled. The button name is passed as the
                // assertion message so that a failure shows which one was enabled.
                foreach (string button in new[] { "ReadDocument", "Shutdown", "buttonEjectDocument", "buttonInitUHF", "buttonGetEPC" })
                {
                    Assert.False(harness.Ui(() => harness.Field<Button>(button).Enabled), button);
                }
            }
        }
    }
}
