using System;
using System.Linq;
using ReaderExpoCore.Source;
using ReaderExpoCore.Source.Interface;
using ReaderExpoCore.Source.Reader;
using Xunit;

namespace ReaderSuite.Tests
{
    [Collection("ReaderStandIn")]
    public class CoreTests
    {
        private readonly CoreFixture prCore;

        public CoreTests(CoreFixture aCore)
        {
            prCore = aCore;
        }

        [Fact]
        public void StartGoesThroughInitialisingToAsleepAndBuildsTheManagersOnce()
        {
            Assert.IsType<CoreNotInitialisedException>(prCore.NotInitialisedError);
            Assert.Equal(1, prCore.InitCount);
            Assert.Equal(new[] { ReaderState.Initialising, ReaderState.Shutdown, ReaderState.Asleep },
                prCore.StartEvents.Where(e => e.Task == TaskType.ReaderStatus).Select(e => (ReaderState)e.Data).ToArray());
            Assert.Throws<CoreAlreadyInitialisedException>(() => CoreManager.CreateInstance(null, null, null, null, null, null, null));
            CoreManager core = CoreManager.Instance;
            Assert.NotNull(core.FeatureManager);
            Assert.NotNull(core.SchemeManager);
            Assert.NotNull(core.HotkeyManager);
            Assert.NotNull(core.DialogueManager);
            Assert.True(core.PanelManager[""].HasPanel(Ids.Of(CorePanels.ReadPanel)));
            Assert.True(core.FeatureManager.HasFeature(Ids.Of(CoreFeatures.Images)));
        }
    }
}
