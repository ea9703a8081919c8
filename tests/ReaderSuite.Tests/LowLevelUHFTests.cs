/*
 * Tests the UHF tab of MainForm against tags stored as files. Open writes reader.cfg with the
 * UHFModule switch and one folder per tag holding its four memory banks in hex. It then points
 * TORRADOR_READER_DIR at the folder, opens the form, enables its controls and selects the UHF tab.
 * Each test clicks UHF buttons and either waits for the text appended to the output box or takes
 * the error message box. Dispose closes the form before shutting the UHF module, clearing the
 * error handler and removing the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LowLevelExample.NET;
using TORRADOR.Readers.Modules;
using Xunit;

namespace ReaderSuite.Tests
{
    /// <summary>The UHF tab of LowLevelExample.NET, on UHF tags the tests make in a temp reader folder.</summary>
    [Collection("ReaderStandIn")]
    public class LowLevelUHFTests : IDisposable
    {
        private readonly string prOldReaderDir = Environment.GetEnvironmentVariable("TORRADOR_READER_DIR");
        private readonly string prReaderDir = Path.Combine(Path.GetTempPath(), "uhf-" + Guid.NewGuid().ToString("N"));
        private FormHarness<MainForm> prHarness;

        private void Open(bool aUHFModule, params string[] aTags)
        {
            Directory.CreateDirectory(Path.Combine(prReaderDir, "uhf"));
            // A bool concatenates as True or False.
            File.WriteAllText(Path.Combine(prReaderDir, "reader.cfg"), "UHFModule=" + aUHFModule + "\n");
            // each tag: its name and its reserved, epc, tid and user banks in hex
            for (int i = 0; i < aTags.Length; i += 5)
            {
                // Arguments come in groups of five, a folder name followed by four banks, so
                // aTags' length must be a multiple of five.
                string tag = Directory.CreateDirectory(Path.Combine(prReaderDir, "uhf", aTags[i])).FullName;
                string[] banks = { "reserved", "epc", "tid", "user" };
                for (int b = 0; b < 4; b++)
                {
                    // Each bank file holds its hex as given, spaces included, plus a newline; an
                    // empty string gives an empty bank.
                    File.WriteAllText(Path.Combine(tag, banks[b]), aTags[i + 1 + b] + "\n");
                }
            }
            Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", prReaderDir);
            prHarness = new FormHarness<MainForm>(() => new MainForm());
            // The Doc Read Initialise enables every control, the UHF ones with them.
            prHarness.Ui(() => typeof(MainForm).GetMethod("EnableControls", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(prHarness.Form, new object[] { true }));
            TabControl tabs = prHarness.Field<TabControl>("tabControlMain");
            TabPage uhf = prHarness.Field<TabPage>("tabPageUHF");
            prHarness.Ui(() => tabs.SelectedTab = uhf);
        }

        private string Output()
        {
            TextBox output = prHarness.Field<TextBox>("txtUHFOutput");
            return prHarness.Ui(() => output.Text);
        }

        private void ClickAndWaitFor(string aButton, string aOutput)
        {
            prHarness.Click(aButton);
            // Only the end of the output is checked, so lines from earlier clicks don't matter; on
            // failure the message shows the whole output.
            Assert.True(prHarness.WaitFor(() => Output().EndsWith(aOutput)), aButton + " gave: " + Output());
        }

        public void Dispose()
        {
            // Stays null when Open threw before the form was created.
            if (prHarness != null)
            {
                prHarness.Dispose();
            }
            UHF.Shutdown();
            // Cleared so that no handler registered during this test stays set for the next one.
            Reader.SetErrorHandler(null, IntPtr.Zero);
            Environment.SetEnvironmentVariable("TORRADOR_READER_DIR", prOldReaderDir);
            Directory.Delete(prReaderDir, true);
        }

        [Fact]
        public void UHFTabFollowsDocReadAndInitialises()
        {
            Open(true);
            Assert.Equal("UHF", prHarness.Ui(() => prHarness.Field<TabControl>("tabControlMain").TabPages[1].Text));
            ClickAndWaitFor("buttonInitUHF", "Initialising UHF...\r\nInitialise success\r\n");
        }

        [Fact]
        public void InitialiseWithoutUHFModuleShowsTheErrorCode()
        {
            Open(false);
            prHarness.Click("buttonInitUHF");
            Assert.Equal("Error: Unable to initialise - ErrorCode [NoDeviceFound]", prHarness.TakeMessageBox());
            Assert.False(UHF.IsInitialised());
        }

        [Fact]
        public void TagCommandsShowTheirBytesInHex()
        {
            // Tag a has eight zero reserved bytes, an EPC bank of ABCD 1000 11223344, TID E2801105
            // and user bytes 010203040506. Tag b has empty reserved and user banks.
            Open(true,
                "a", "00000000 00000000", "ABCD 1000 11223344", "E2801105", "010203040506",
                "b", "", "0000 0800 5566", "E2003412", "");
            ClickAndWaitFor("buttonInitUHF", "Initialise success\r\n");
            // GetEPC drops the EPC bank's first four bytes: ABCD 1000 11223344 shows as 11 22 33
            // 44.
            ClickAndWaitFor("buttonGetEPC", "GetEPC command queued\r\n11 22 33 44\r\n");
            ClickAndWaitFor("buttonGetTID", "GetTID command queued\r\nE2 80 11 05\r\n");
            prHarness.Ui(() =>
            {
                // Offset and length count 16-bit words. Tag a's user bank 0102 0304 0506 at offset
                // 1, length 1 gives 03 04.
                prHarness.Field<ComboBox>("comboUHFMemoryBank").SelectedIndex = 3;
                prHarness.Field<NumericUpDown>("numudUHFOffset").Value = 1;
                prHarness.Field<NumericUpDown>("numudUHFLength").Value = 1;
            });
            ClickAndWaitFor("buttonGetMemoryBank", "GetMemoryBank command queued\r\n03 04\r\n");
            // Each tag in field shows its EPC bank from the third byte on: 10 00 11 22 33 44 for
            // tag a, then 08 00 55 66 for tag b.
            ClickAndWaitFor("buttonGetTagsInField", "GetTagsInField command queued\r\n10 00 11 22 33 44 08 00 55 66\r\n");
            // Every bank is preceded by a two-byte length, in the order reserved, EPC, TID, user.
            // Tag a starts with 00 08 and eight zeros, and tag b's empty reserved bank is just 00
            // 00.
            ClickAndWaitFor("buttonGetMemoryFromMap", "GetTagMemoryFromMap command queued\r\n"
                + "00 08 00 00 00 00 00 00 00 00 00 08 AB CD 10 00 11 22 33 44 00 04 E2 80 11 05 00 06 01 02 03 04 05 06 "
                + "00 00 00 06 00 00 08 00 55 66 00 04 E2 00 34 12 00 00\r\n");
        }

        [Fact]
        public void CommandsAreRefusedWithNoTagAndAfterShutdown()
        {
            // No tag folders are written, so GetEPC has no tag to queue for.
            Open(true);
            ClickAndWaitFor("buttonInitUHF", "Initialise success\r\n");
            prHarness.Click("buttonGetEPC");
            Assert.Equal("Error: Unable to queue GetEPC command - ErrorCode [E_NO_TAG]", prHarness.TakeMessageBox());
            ClickAndWaitFor("buttonShutdownUHF", "Shutdown success\r\n");
            prHarness.Click("buttonGetTID");
            Assert.Equal("Error: Unable to queue GetTID command - ErrorCode [E_NOT_INITIALISED]", prHarness.TakeMessageBox());
        }
    }
}
