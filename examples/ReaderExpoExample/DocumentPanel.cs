// The example front end's feature and panel: the enums whose attributes name them (the core builds
// them with FeatureManager.BuildFeatures and FloatingPanelManager.BuildPanels), a feature that asks
// the reader for the codeline, the visible image and the chip data, and a panel that shows the
// codeline and the visible image (the chip data are written only by image saving, as SCDG* files).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ReaderExpoCore.Source;
using ReaderExpoCore.Source.Feature;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.FloatingWindow;
using ReaderExpoCore.Source.Reader;
using ReaderExpoCore.Source.Utils;
using TORRADOR.Readers.FullPage;

namespace ReaderExpoExample
{
    public enum ExampleFeatures
    {
        [LocalisedStringRef("Document"), InstanceData(typeof(DocumentFeature))] Document
    }

    public enum ExampleFeatureParams
    {
        [OnByDefault(true)] Codeline,
        [OnByDefault(true)] VisibleImage,
        [OnByDefault(true)] ChipData
    }

    public enum ExamplePanels
    {
        [LocalisedStringRef("Document"), InstanceData(typeof(DocumentPanel))] DocumentPanel
    }

    /// <summary>
    /// Sets the reader stand-in's puDataToSend bits (see its FullPage/Reader.cs): codeline 0x4000,
    /// visible image 0x1, chip photo and data groups 0x70, with progress on.
    /// </summary>
    public class DocumentFeature : Feature
    {
        private static EnumContainer Param(ExampleFeatureParams aParam)
        {
            return new EnumContainer(typeof(ExampleFeatureParams), aParam);
        }

        public DocumentFeature()
            : base(new EnumContainer(typeof(ExampleFeatures), ExampleFeatures.Document),
                   new[] { Param(ExampleFeatureParams.Codeline), Param(ExampleFeatureParams.VisibleImage), Param(ExampleFeatureParams.ChipData) })
        {
        }

        public override void DoActivation(ref ReaderSettings aSettings, List<EnumContainer> aActiveParams)
        {
            aSettings.puDataToSend.send |= (aActiveParams.Contains(Param(ExampleFeatureParams.Codeline)) ? 0x4000 : 0)
                | (aActiveParams.Contains(Param(ExampleFeatureParams.VisibleImage)) ? 0x1 : 0)
                | (aActiveParams.Contains(Param(ExampleFeatureParams.ChipData)) ? 0x70 : 0);
            aSettings.puDataToSend.progress = 1;
        }

        public override void DoDeactivation(ref ReaderSettings aSettings)
        {
            aSettings.puDataToSend.send &= ~0x4071;
        }

        public override bool IsDataRelevent(DataType aDataType)
        {
            return aDataType == DataType.DTCodeLineUnformatted || aDataType == DataType.DTVis
                || aDataType == DataType.DT2DStreamPhoto || aDataType == DataType.DT2DStreamDataComplete1 || aDataType == DataType.DT2DStreamDataComplete2;
        }
    }

    /// <summary>Shows the codeline (after the front end's MRZ corrections) and the visible image.</summary>
    public class DocumentPanel : FloatingPanel
    {
        private readonly Label prCodeline = new Label { Dock = DockStyle.Bottom, Height = 48, Font = new Font(FontFamily.GenericMonospace, 10f) };
        private readonly PictureBox prImage = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

        public DocumentPanel()
            : base(new EnumContainer(typeof(ExamplePanels), ExamplePanels.DocumentPanel), "Document", Capability.Resizable,
                   new[] { new EnumContainer(typeof(ExampleFeatures), ExampleFeatures.Document) })
        {
            ContentContainer.Controls.Add(prImage);
            ContentContainer.Controls.Add(prCodeline);
        }

        public override void ProcessData(ReaderData aData)
        {
            if (aData.DataType == DataType.DTCodeLineUnformatted)
            {
                string[] lines = ((string)aData.Data + "\r\r").Split('\r');
                int count = ((string)aData.Data).Split('\r').Length;
                CoreManager.Instance.ReaderManager.MrzCorrection(ref lines[0], ref lines[1], ref lines[2], count);
                prCodeline.Text = string.Join("\n", lines, 0, count);
            }
            else if (aData.DataType == DataType.DTVis)
            {
                prImage.Image = aData.Data as Bitmap;
            }
        }

        public override void ClearContent()
        {
            base.ClearContent();
            prCodeline.Text = "";
            prImage.Image = null;
        }
    }
}
