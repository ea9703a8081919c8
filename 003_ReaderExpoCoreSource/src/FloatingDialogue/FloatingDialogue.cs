using System.Drawing;
using System;
using ReaderExpoCore.Source.Utils;
using ReaderExpoCore.Source.FloatingWindow;
using System.Windows.Forms;

namespace ReaderExpoCore.Source.FloatingDialogue
{
    /// <summary>
    /// The FloatingDialogue class provides methods for creating a draggable dialogue window that
    /// can be overlaid on the main autosetup form. FloatingDialogues provide the showing of error
    /// conditions.
    /// </summary>
    public class FloatingDialogue : FloatingWindow.FloatingWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Constructor
        /// </summary>
        public FloatingDialogue(DialogueIDContainer aDialogueID, string aCaption, Capability aCapabilities)
            : base(aDialogueID, aCaption, aCapabilities)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The required designer default constructor
        /// </summary>
        public FloatingDialogue()
        {
        }

        /// <summary>
        /// Event called to indicate that the container has resized
        /// </summary>
        /// <param name="aContainer">the container</param>
        public override void OnContainerResize(Panel aContainer)
        {
            // Centres the dialogue and clamps each coordinate to at least 1. An 800x600 container
            // and a 300x200 dialogue give (400-150, 300-100) = (250, 200). A 200-wide container
            // with a 300-wide dialogue gives 100-150 = -50, which is clamped to 1.
            base.OnContainerResize(aContainer);

            // Find the dialogue centre points in x & y
            Int32 lXCentre = aContainer.Width / 2;
            // A container under 2 pixels wide or high still gives a centre of 1.
            lXCentre = lXCentre > 0 ? lXCentre : 1;

            Int32 lYCentre = aContainer.Height / 2;
            lYCentre = lYCentre > 0 ? lYCentre : 1;

            // Create a central point for the dialogue position
            Int32 lDialogueX = lXCentre - (this.Width / 2);
            lDialogueX = lDialogueX > 0 ? lDialogueX : 1;

            Int32 lDialogueY = lYCentre - (this.Height / 2);
            lDialogueY = lDialogueY > 0 ? lDialogueY : 1;

            // Set up window attributes
            this.Left = lDialogueX;
            this.Top = lDialogueY;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
