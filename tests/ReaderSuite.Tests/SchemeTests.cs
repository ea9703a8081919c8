// Schemes and dialogues of ReaderExpoCore (issue 8), through SchemeManager, Scheme and
// FloatingDialogueManager on the shared CoreFixture, with scheme files the tests write in the
// fixture's cfg folder. A user file of an unknown newer version is refused with a serious error,
// which ends the process: that path is tried in the example, not here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ReaderExpoCore.Source;
using ReaderExpoCore.Source.Feature;
using ReaderExpoCore.Source.FloatingDialogue;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.FloatingWindow;
using ReaderExpoCore.Source.Hotkey;
using ReaderExpoCore.Source.Scheme;
using ReaderExpoCore.Source.Utils;
using TORRADOR.Readers.FullPage;
using Xunit;

namespace ReaderSuite.Tests
{
    [Collection("ReaderStandIn")]
    public class SchemeTests : IDisposable
    {
        /// <summary>
        /// The shared core: UI thread, cfg folder, records of errors and scheme initialisations,
        /// and the form and panel that schemes are shown in.
        /// </summary>
        private readonly CoreFixture prCore;

        public SchemeTests(CoreFixture aCore)
        {
            prCore = aCore;
        }

        private static SchemeManager Sm { get { return CoreManager.Instance.SchemeManager; } }
        private string User { get { return Path.Combine(prCore.CfgDir, "UserSchemes.xml"); } }
        private string Default { get { return Path.Combine(prCore.CfgDir, "DefaultSchemes.xml"); } }

        public void Dispose()
        {
            // Each test ends with no scheme shown, no schemes loaded and no scheme files. This is
            // what lets each test write its own files and expect clean names.
            prCore.HideScheme();
            prCore.Ui(() => Sm.RemoveAllSchemes());
            File.Delete(User);
            File.Delete(Default);
        }

        // ---- scheme files as the serialiser writes them; 1.1 held one panel group's fields directly in puPanelDetails
        private static string Enum(string aType, string aValue, int aInt)
        {
            return "<SerialisableEnumContainer><puEnumTypeString>" + aType + "</puEnumTypeString><puEnumValue>" + aValue + "</puEnumValue><puIntegerValue>" + aInt + "</puIntegerValue></SerialisableEnumContainer>";
        }

        /// <summary>
        /// A 1.1-shape panel group body. ReadPanel is at (30,40) with an empty size list and no
        /// wrapper or group name.
        /// </summary>
        private static readonly string Panel11 = "<puPanelIDs>" + Enum(typeof(CorePanels).AssemblyQualifiedName, "ReadPanel", 0) + "</puPanelIDs><puPanelPositions><Point><X>30</X><Y>40</Y></Point></puPanelPositions><puPanelSizes />";

        private static string Group(string aName)
        {
            // Wraps the 1.1 body in a named SerialisablePanelDetails, the grouped shape that 1.2
            // and later files hold.
            return "<SerialisablePanelDetails><puPanelName>" + aName + "</puPanelName>" + Panel11 + "</SerialisablePanelDetails>";
        }

        private static string SchemeXml(string aName, string aPanels, string aParams, string aKey = "None", string aDescription = "")
        {
            // aParams is inserted as raw XML, so callers pass the whole puFeatureParams element.
            // The hotkey never has modifiers, and plugins are always empty.
            return "<SerialisableScheme><puName>" + aName + "</puName><puDescription>" + aDescription + "</puDescription><puPanelDetails>" + aPanels + "</puPanelDetails><puHotkey><puKeyValue>" + aKey
                + "</puKeyValue><puShift>false</puShift><puAlt>false</puAlt><puCtrl>false</puCtrl></puHotkey>" + aParams + "<puActivePlugins /></SerialisableScheme>";
        }

        private static void WriteFile(string aPath, int aMinor, params string[] aSchemes)
        {
            // Files are always major version 1. Only the minor number varies, and 3 is the version
            // the loader writes back.
            File.WriteAllText(aPath, "<?xml version=\"1.0\"?>\n<SchemeContainer>\n  <FileVersion><Major>1</Major><Minor>" + aMinor + "</Minor></FileVersion>\n  <SerialisableSchemes>\n    "
                + string.Join("\n    ", aSchemes) + "\n  </SerialisableSchemes>\n</SchemeContainer>\n");
        }

        private List<string> Load(bool aRevert)
        {
            // Loading runs on the fixture's UI thread, and the scheme names are read in the same
            // call.
            return prCore.Ui(() =>
            {
                Sm.LoadSchemes(aRevert);
                return Sm.SchemeNames;
            });
        }

        private static List<string> Active(string aScheme)
        {
            // Returns only the value names of active params, so the checks ignore types and
            // integers.
            return Sm.GetScheme(aScheme).FeatureParams.GetActiveParams().Select(p => p.EnumValue).ToList();
        }

        private static PanelDetails Details(string aGroup, CorePanels aPanel, int aLeft, int aTop)
        {
            // One panel per group, always sized 297x185.
            return new PanelDetails(aGroup, new List<EnumContainer> { Ids.Of(aPanel) }, new List<Point> { new Point(aLeft, aTop) }, new List<Size> { new Size(297, 185) });
        }

        private static Scheme NewScheme(string aName, string aDescription, Keys aKey, params PanelDetails[] aGroups)
        {
            // No feature params and no plugins.
            return new Scheme(aName, aDescription, aGroups.ToList(), aKey, new List<EnumContainer>(), new List<string>(), false);
        }

        private bool Warned(string aText)
        {
            // Matches Warning-level records only, by substring. Callers clear the records first so
            // that older warnings cannot match.
            return prCore.Errors.Any(e => e.MessageLevel == MessageLevel.Warning && e.ErrorMessage.Contains(aText));
        }

        [Fact]
        public void LoadTakesTheTemplateWithoutAUserFileThenTheUserFileAndRevertsToTheTemplate()
        {
            // Both schemes are written at minor 3 with the grouped shape.
            WriteFile(Default, 3, SchemeXml("Tpl1", Group("Tpl1"), "<puFeatureParams />", "F2"), SchemeXml("Tpl2", Group("Tpl2"), "<puFeatureParams />", "F3"));
            File.Delete(User);
            // With no user file, the template is loaded and copied into a new user file at minor
            // 3.
            Assert.Equal(new[] { "Tpl1", "Tpl2" }, Load(false));
            Assert.Contains("<Minor>3</Minor>", File.ReadAllText(User));
            Assert.Contains("<puName>Tpl2</puName>", File.ReadAllText(User));

            WriteFile(User, 3, SchemeXml("Mine", Group("Mine"), "<puFeatureParams />", "F4"));
            // Once a user file exists it is loaded instead of the template, and its panel position
            // survives the load.
            Assert.Equal(new[] { "Mine" }, Load(false));
            prCore.Ui(() => Assert.Equal(new Point(30, 40), Sm.GetScheme("Mine").PanelDetails[0].PanelPositions[0]));
            // Reverting reloads the template in place of the user's schemes.
            Assert.Equal(new[] { "Tpl1", "Tpl2" }, Load(true));

            // A missing template when reverting: a minor error, the schemes stay.
            File.Delete(Default);
            prCore.ClearRecords();
            Assert.Equal(new[] { "Tpl1", "Tpl2" }, Load(true));
            Assert.Contains(prCore.Errors, e => e.MessageLevel == MessageLevel.MinorError && e.ErrorMessage == "Failed to revert to default schemes.");

            // A 1.1 template without a user file: the template is upgraded into the user file.
            WriteFile(Default, 1, SchemeXml("Old", Panel11, "<puFeatureParams />", "F2"));
            File.Delete(User);
            // The 1.1 template is upgraded as it loads, and CR5400 is added. The template file
            // itself keeps minor 1, while the user file receives the upgrade.
            Assert.Equal(new[] { "Old", "CR5400" }, Load(false));
            Assert.Contains("<Minor>1</Minor>", File.ReadAllText(Default));
        }

        [Fact]
        public void OldUserFilesAreUpgradedTo13()
        {
            // 1.1 without CR5400: panel groups wrapped and named after their scheme, CR5400 added;
            // Barcodes' empty params replaced by the feature, AAMVA Licences' params get it inside.
            string vis = Enum("", "VisImage", 0);
            // vis is a VisImage param with an empty type string.
            WriteFile(User, 1, SchemeXml("Barcodes", Panel11, "<puFeatureParams />", "F2"), SchemeXml("AAMVA Licences", Panel11, "<puFeatureParams>" + vis + "</puFeatureParams>", "F3"));
            Assert.Equal(new[] { "Barcodes", "AAMVA Licences", "CR5400" }, Load(false));
            prCore.Ui(() =>
            {
                PanelDetails group = Sm.GetScheme("AAMVA Licences").PanelDetails.Single();
                Assert.Equal("AAMVA Licences", group.PanelName);
                Assert.Equal(new[] { Ids.Of(CorePanels.ReadPanel) }, group.PanelIDs);
                Assert.Equal(new Point(30, 40), group.PanelPositions[0]);
                Assert.Equal(new[] { "UseVisibleForBarcode" }, Active("Barcodes"));
                // AAMVA Licences keeps its VisImage and gains UseVisibleForBarcode. Order is not
                // fixed, hence the sort.
                Assert.Equal(new[] { "UseVisibleForBarcode", "VisImage" }, Active("AAMVA Licences").OrderBy(p => p));
                Assert.Equal(Keys.F3, Sm.GetScheme("AAMVA Licences").Hotkey);
                Assert.Equal("CR5400", Sm.GetScheme("CR5400").PanelDetails.Single().PanelName);
            });
            Assert.Contains("<Minor>3</Minor>", File.ReadAllText(User));

            // 1.1 with a CR5400 scheme: it is replaced by the packaged one; a name with XML's
            // special characters names its panel group as it is.
            WriteFile(User, 1, SchemeXml("CR5400", Panel11, "<puFeatureParams />", "F9", "old"), SchemeXml("A &amp; &lt;B&gt;", Panel11, "<puFeatureParams />"));
            Assert.Equal(new[] { "CR5400", "A & <B>" }, Load(false));
            prCore.Ui(() =>
            {
                Assert.Equal("A & <B>", Sm.GetScheme("A & <B>").PanelDetails.Single().PanelName);
                Assert.Equal("CR5400", Sm.GetScheme("CR5400").Description);
                // The packaged CR5400 replaces the file's one: its description is reset and its
                // one group holds no panels.
                Assert.Empty(Sm.GetScheme("CR5400").PanelDetails.Single().PanelIDs);
            });

            // 1.2 whose schemes already hold the feature: left as they are.
            string feature = Enum("", "UseVisibleForBarcode", -1);
            WriteFile(User, 2, SchemeXml("Barcodes", Group("Barcodes"), "<puFeatureParams>" + feature + "</puFeatureParams>"), SchemeXml("AAMVA Licences", Group("AAMVA Licences"), "<puFeatureParams>" + vis + feature + "</puFeatureParams>"));
            Assert.Equal(new[] { "Barcodes", "AAMVA Licences" }, Load(false));
            prCore.Ui(() => Assert.Equal(new[] { "UseVisibleForBarcode" }, Active("Barcodes")));
            string upgraded = File.ReadAllText(User);
            Assert.Contains("<Minor>3</Minor>", upgraded);
            // Exactly two UseVisibleForBarcode entries remain after the upgrade to minor 3, one
            // per scheme, so the feature is not added a second time.
            Assert.Equal(2, upgraded.Split(new[] { "<puEnumValue>UseVisibleForBarcode<" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ShowSchemeBuildsItsTabsAndPanelsAndItsHotkeyAndHideClearTheScreen()
        {
            FloatingPanel read = prCore.Ui(() =>
            {
                // Two groups (Front and Back) with F6, IRImage as a param and PluginB enabled.
                Sm.AddScheme(new Scheme("Tabs", "", new List<PanelDetails> { Details("Front", CorePanels.ReadPanel, 15, 25), Details("Back", CorePanels.CodelinePanel, 35, 45) }, Keys.F6,
                    new List<EnumContainer> { Ids.Of(CoreFeatureParams.IRImage) }, new List<string> { "PluginB" }, false));
                Sm.AddScheme(NewScheme("Single", "", Keys.F7 | Keys.Control, Details("Single", CorePanels.CodelinePanel, 5, 5)));
                Assert.True(Sm.ShowScheme("Tabs"));
                // The panel is fetched on the UI thread, but it becomes visible later. The test
                // therefore polls for visibility from outside.
                return CoreManager.Instance.PanelManager["Front"].GetPanel(Ids.Of(CorePanels.ReadPanel));
            });
            Assert.True(prCore.WaitFor(() => read.Visible));
            prCore.Ui(() =>
            {
                // A scheme with two groups shows them as pages of one TabControl named after the
                // groups.
                Assert.Equal(new[] { "Front", "Back" }, prCore.Panel.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(t => t.Text));
                Assert.Contains("Tabs", prCore.SchemeInits);
                Assert.Equal(new Point(15, 25), read.Location);
                Assert.Contains(Ids.Of(CorePanels.CodelinePanel), CoreManager.Instance.PanelManager["Back"].ActivePanels);
                // Showing the scheme pushes its params to the reader settings. Only the low two
                // bits of the send mask are compared.
                Assert.Equal(0x2, Send() & 0x3); // the scheme's params: IR, not the default vis
                Assert.Equal(new[] { "PluginB" }, (List<string>)typeof(Reader).GetField("prEnabledPlugins", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

                // A Ctrl+F7 key-down on the form switches to the scheme holding that hotkey.
                CoreManager.Instance.KeyDownEventHandler(prCore.Form, new KeyEventArgs(Keys.F7 | Keys.Control));
                // Two Key values with the same character and modifier collapse to one set entry,
                // so Key has value equality and hashing.
                Assert.Single(new HashSet<Key> { new Key('a', KeyModifier.Ctrl), new Key('a', KeyModifier.Ctrl) });
                Assert.Equal("Single", Sm.ActiveSchemeName);
                // A single-group scheme is shown without tabs, and only its group stays in the
                // panel manager.
                Assert.Empty(prCore.Panel.Controls.OfType<TabControl>());
                Assert.Equal(new[] { "Single" }, CoreManager.Instance.PanelManager.Keys);
                Assert.Equal(0, Send() & 0x3);

                prCore.ClearRecords();
                // An unknown name shows nothing, returns false and records a warning.
                Assert.False(Sm.ShowScheme("Nope"));
                Assert.True(Warned("Could not show scheme 'Nope'."));
                Sm.HideScheme("Single");
                Assert.Null(Sm.ActiveSchemeName);
                Assert.Empty(CoreManager.Instance.PanelManager);
                // Hiding clears the active name, the panel groups and every visible floating
                // panel.
                Assert.Empty(prCore.Panel.Controls.OfType<FloatingPanel>().Where(p => p.Visible));
            });
        }

        private static int Send()
        {
            // Reads the reader's current settings, which ShowScheme has just updated.
            ReaderSettings settings;
            Reader.GetSettings(out settings);
            return settings.puDataToSend.send;
        }

        [Fact]
        public void SchemesAreEditedSavedExportedAndImported()
        {
            EnumContainer readId = Ids.Of(CorePanels.ReadPanel), codeId = Ids.Of(CorePanels.CodelinePanel);
            Keys key = Keys.F8 | Keys.Control | Keys.Shift;
            string export = Path.Combine(prCore.ReaderDir, "exported.xml");
            prCore.Ui(() =>
            {
                // The hotkey combines F8, Ctrl and Shift, so the modifiers must survive export and
                // import.
                Sm.AddScheme(NewScheme("Edit", "first", key, Details("Edit", CorePanels.ReadPanel, 30, 30)));
                prCore.ClearRecords();
                // A second scheme with an existing name is refused. The first stays, and the
                // refused scheme's F9 is never registered.
                Sm.AddScheme(NewScheme("Edit", "second", Keys.F9));
                Assert.Equal("first", Sm.GetScheme("Edit").Description);
                Assert.True(Warned("Couldn't add new scheme Edit"));
                Assert.False(CoreManager.Instance.HotkeyManager.IsHotkeyAssigned(Keys.F9));

                // A moved panel's position goes to the user file.
                Assert.True(Sm.ShowScheme("Edit"));
                FloatingPanel read = CoreManager.Instance.PanelManager["Edit"].GetPanel(readId);
                // Moving the shown panel is enough, because SaveSchemes reads the live position
                // back into the scheme.
                read.Location = new Point(140, 150);
                Sm.SaveSchemes();
                Assert.Contains("<X>140</X>", File.ReadAllText(User));
                Scheme scheme = Sm.GetScheme("Edit");
                // Writes a position and size straight into the scheme's stored group.
                scheme.SetPanelPosition(readId, 60, 70, 300, 200, "edit");
                Assert.Equal(new Point(60, 70), scheme.PanelDetails[0].PanelPositions[0]);
                Assert.Equal(new Size(300, 200), scheme.PanelDetails[0].PanelSizes[0]);

                // Rebuild: unselected panels dropped, new ones laid out in rows within the width, params rebuilt.
                FeatureParams shown = new FeatureParams();
                shown.AddAcceptedParam(Ids.Of(CoreFeatureParams.IRImage), false);
                shown.SetParamActive(Ids.Of(CoreFeatureParams.IRImage), true);
                // An empty selection for the group drops its panels and their positions together.
                scheme.Rebuild(1000, new Dictionary<string, List<EnumContainer>> { { "Edit", new List<EnumContainer>() } }, new List<string>(), shown, key);
                Assert.Empty(scheme.PanelDetails[0].PanelIDs);
                Assert.Empty(scheme.PanelDetails[0].PanelPositions);
                // Two panels with a width of read.Width + 60 leave no room beside the first. The
                // second therefore starts a new row at x 20, 20 below the first panel's bottom: 20
                // + read.Height + 20.
                scheme.Rebuild(read.Width + 60, new Dictionary<string, List<EnumContainer>> { { "Edit", new List<EnumContainer> { readId, codeId } } }, new List<string> { "PluginA" }, shown, Keys.F10);
                Assert.Equal(new[] { readId, codeId }, scheme.PanelDetails[0].PanelIDs);
                Assert.Equal(new[] { new Point(20, 20), new Point(20, 40 + read.Height) }, scheme.PanelDetails[0].PanelPositions);
                // The rebuilt params hold VisImage as well as the IRImage that was passed active.
                Assert.Equal(new[] { "IRImage", "VisImage" }, Active("Edit").OrderBy(p => p));
                Assert.Equal(new[] { "PluginA" }, scheme.ActivePlugins);
                Assert.Equal(Keys.F10, scheme.Hotkey);

                // Replacing by name swaps the whole scheme, including its description.
                Sm.ReplaceScheme("Edit", NewScheme("Edit", "replaced", key, Details("Edit", CorePanels.CodelinePanel, 5, 5)));
                Assert.Equal("replaced", Sm.GetScheme("Edit").Description);

                // Export, remove all, import: the set comes back with its hotkey and modifiers.
                Sm.HideScheme("Edit");
                // Exports the current set. Removing all schemes also unregisters their hotkeys.
                Sm.ExportSchemes(export);
                Sm.RemoveAllSchemes();
                Assert.Empty(Sm.SchemeNames);
                Assert.False(CoreManager.Instance.HotkeyManager.IsHotkeyAssigned(key));
                // The import restores the replaced description and the full hotkey, and registers
                // that hotkey again.
                Sm.ImportSchemes(export);
                Assert.Equal(new[] { "Edit" }, Sm.SchemeNames);
                Assert.Equal("replaced", Sm.GetScheme("Edit").Description);
                Assert.Equal(key, Sm.GetScheme("Edit").Hotkey);
                Assert.True(CoreManager.Instance.HotkeyManager.IsHotkeyAssigned(key));

                Sm.RemoveScheme("Edit");
                Assert.False(Sm.HasScheme("Edit"));
                Assert.False(CoreManager.Instance.HotkeyManager.IsHotkeyAssigned(key));

                // A resizable panel whose scheme stored no size gets one when saved.
                EnumContainer sizedId = Ids.Of(SchemePanels.Sized);
                // The group stores a position but an empty size list.
                Sm.AddScheme(NewScheme("Sized", "", Keys.None, new PanelDetails("Sized", new List<EnumContainer> { sizedId }, new List<Point> { new Point(5, 5) }, new List<Size>())));
                Assert.True(Sm.ShowScheme("Sized"));
                // The panel is added by hand because SchemePanels has no built-in panel behind it.
                // Being Resizable, it gets its size recorded on save.
                CoreManager.Instance.PanelManager["Sized"].AddPanel(new SizedPanel());
                Sm.SaveSchemes();
                Assert.Single(Sm.GetScheme("Sized").PanelDetails[0].PanelSizes);
            });
        }

        [Fact]
        public void DialoguesAreBuiltCentredWarnedDeactivatedAndRemoved()
        {
            // The dialogue is identified by the enum type together with its member.
            DialogueIDContainer id = new DialogueIDContainer(typeof(SchemeDialogues), SchemeDialogues.Note);
            FloatingDialogueManager dialogues = CoreManager.Instance.DialogueManager;
            FloatingDialogue note = prCore.Ui(() =>
            {
                // Dialogues are built from the enum type. The Note member's attribute pairs it
                // with NoteDialogue.
                dialogues.BuildDialogues(typeof(SchemeDialogues));
                dialogues.ActivateDialogue(id);
                return dialogues.GetDialogue(id);
            });
            try
            {
                Assert.True(prCore.WaitFor(() => note.Visible));
                prCore.Ui(() =>
                {
                    // The dialogue is centred in the host panel using integer division.
                    Assert.Equal(new Point((prCore.Panel.Width - note.Width) / 2, (prCore.Panel.Height - note.Height) / 2), note.Location);
                    prCore.ClearRecords();
                    // Activating a dialogue that is already shown only records a warning.
                    dialogues.ActivateDialogue(id);
                    Assert.True(Warned("Could not show dialogue"));
                    dialogues.DeactivateDialogue(id);
                    // Deactivating takes the dialogue out of the host panel's controls.
                    Assert.False(prCore.Panel.Controls.Contains(note));

                    // Every ShowScheme deactivates all dialogues.
                    dialogues.ActivateDialogue(id);
                    Assert.True(prCore.Panel.Controls.Contains(note));
                    Sm.AddScheme(NewScheme("Dialogue", "", Keys.None, Details("Dialogue", CorePanels.CodelinePanel, 5, 5)));
                    // Showing a scheme takes the active dialogue down with it.
                    Assert.True(Sm.ShowScheme("Dialogue"));
                    Assert.False(prCore.Panel.Controls.Contains(note));
                });
            }
            finally
            {
                // Removed in finally so that a failed assertion cannot leave the dialogue
                // registered for later tests.
                prCore.Ui(() => dialogues.RemoveDialogue(id));
            }
            Assert.False(prCore.Ui(() => dialogues.HasDialogue(id)));
        }
    }

    // ---- The caller's part: a test-made dialogue
    public enum SchemeDialogues
    {
        /// <summary>
        /// InstanceData pairs this member with NoteDialogue, and LocalisedStringRef gives its name
        /// reference.
        /// </summary>
        [LocalisedStringRef("Note"), InstanceData(typeof(NoteDialogue))] Note
    }

    public class NoteDialogue : FloatingDialogue
    {
        /// <summary>
        /// Uses the same ID as the enum member, and has no capabilities.
        /// </summary>
        public NoteDialogue() : base(new DialogueIDContainer(typeof(SchemeDialogues), SchemeDialogues.Note), "Note", Capability.None) { }
    }

    // ---- and a test-made resizable panel, its window ID apart from the CorePanels' ones
    public enum SchemePanels
    {
        /// <summary>
        /// The value 10 is the window ID given to Ids.Of.
        /// </summary>
        [LocalisedStringRef("Sized")] Sized = 10
    }

    public class SizedPanel : FloatingPanel
    {
        /// <summary>
        /// Resizable is what lets SaveSchemes give this panel a size. It has no feature params.
        /// </summary>
        public SizedPanel() : base(Ids.Of(SchemePanels.Sized), "Sized", Capability.Resizable, new EnumContainer[0]) { }
    }
}
