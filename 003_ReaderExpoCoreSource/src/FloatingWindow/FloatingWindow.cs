using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ReaderExpoCore.Source.FloatingWindow
{
    /// <summary>
    /// Panel with a drawn border and header. It can be dragged by its header and, when Resizable,
    /// resized from the left, right or bottom edge or a lower corner while keeping the content
    /// aspect ratio.
    /// </summary>
    [Designer(typeof(ContentAreaDesigner))]
    public class FloatingWindow : UserControl
    {
        //--------------------------------------------Colour defines for the base window.--------------------------------
        private Color prMajorBorderColour = Color.Black;
        private Color prMinorBorderColour = Color.White;
        private Color prBackgroundColour = Color.Gray;
        private Color prCaptionColour = Color.LightGray;

        /// <summary>
        /// Filled on the first activation with each content control's Enabled state, and only then.
        /// Later activations restore from it, so controls added after the first activation are not
        /// tracked.
        /// </summary>
        private Dictionary<Control, bool> prControlIsEnabled;
		
		//----------------------------------------------Painting Objects.-------------------------------------------------
		private BufferedGraphicsContext prBufferedGraphicsMgr;
		/// <summary>
		/// Holds the fully drawn frame. It is rebuilt on every size, caption or font change, and
		/// Paint only copies it to the screen.
		/// </summary>
		private BufferedGraphics prBufferedGraphics;

        //------------------------------------------------Data variables.-------------------------------------------------
        private int prUniqueID;
        private Capability prCapabilities;
        private string prCaption;
        private string prSubCaption;
        private Font prCaptionFont;
        private Font prSubCaptionFont;

        private Point prLastMouseLocation;
        private bool prResizeAvailable;
        private bool prResizeActive;
        private bool prResizeEnabled;

        private bool prHeaderDragActive;
        /// <summary>
        /// N is the idle value. No resize case handles it, so a drag in that state leaves the size
        /// unchanged.
        /// </summary>
        private Direction prCurrentResizeDir = Direction.N;
        
        private const int WS_CLIPCHILDREN = 0x02000000;
        /// <summary>
        /// Pixels of frame around the content area, horizontally and vertically. The aspect ratio
        /// applies to the content only, and these are added back on.
        /// </summary>
        private int prBorderWidth;
        private int prBorderHeight;

        public FloatingWindow(int aPanelID, string aCaption, Capability aCapabilities)
        {
            prUniqueID = aPanelID;
            prCaption = aCaption;
            prCapabilities = aCapabilities;
            prCaptionFont = new Font("Verdana", 15.75f, FontStyle.Regular, GraphicsUnit.Point);
            prSubCaptionFont = new Font("Verdana", 12.75f, FontStyle.Regular, GraphicsUnit.Point);
            InitialiseColours();

            // This call is required by the Windows Form Designer.
            InitializeComponent();

            AttachEventHandlers();
            ProcessCapabilities();
          
            DummyContentArea.BackColor = prBackgroundColour;
            DummyContentArea.Visible = false;
            // Hidden until the caller shows it. OnVisibleChanged then rebuilds the buffer.
            this.Visible = false;

            // Runs before the border sizes are measured, while both are still zero. Its
            // minimum-size check therefore ignores the frame on this first call.
            CreateBackBuffer();

            //Don't tweak anything! It all works.
            prBorderWidth = Width - ContentArea.Width;
            // With the designer sizes (297x185 window, 287x140 content) this gives 10 and 45: 5 px
            // padding each side, plus the 30 px header and 5 px separator vertically.
            prBorderHeight = Height - ContentArea.Height;
        }

        /// <summary>
        /// Parameterless form needed by the Visual Studio designer.
        /// </summary>
        public FloatingWindow()
            : this(0, "VS Designer", Capability.None)
        {
            prCaptionFont = new Font("Verdana", 15.75f, FontStyle.Regular, GraphicsUnit.Point);
            prSubCaptionFont = new Font("Verdana", 12.75f, FontStyle.Regular, GraphicsUnit.Point);
        }

        public int UniqueID
                        { get { return prUniqueID; } }

        public string Caption
        {
            get { return prCaption; }
            set 
            { 
                prCaption = value;
                // The caption is drawn into the back buffer, so the buffer must be rebuilt before
                // invalidating. Invalidate alone would repaint the old text. The other caption and
                // font setters follow the same order.
                CreateBackBuffer();
                Invalidate();   //Redraw the cpation with the new text.
            }
        }

        public Font CaptionFont
        {
            get { return prCaptionFont;}
            set 
            { 
                prCaptionFont = value;
                CreateBackBuffer();
                Invalidate();
            }
        }

        public string SubCaption
        {
            get { return prSubCaption; }
            set 
            { 
                prSubCaption = value;
                CreateBackBuffer();
                Invalidate();
            }
        }

        public Font SubCaptionFont
        {
            get { return prSubCaptionFont;}
            set 
            { 
                prSubCaptionFont = value;
                CreateBackBuffer();
                Invalidate();   
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Control ContentContainer
        {
            get { return ContentArea; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Control HeaderContainer
        {
            get { return HeaderArea; }
        }
        
        /// <summary>
        /// Resizing is decided once in the constructor by ProcessCapabilities. Changing
        /// Capabilities later does not alter it.
        /// </summary>
        public Capability Capabilities
        {
            get { return prCapabilities; }
            set { prCapabilities = value;}
        }

        /// <summary>
        /// Minimum total window width in pixels, enforced in CreateBackBuffer and in every resize
        /// direction.
        /// </summary>
        public int MinWidth
        {
            get { return 240; }
        }

        /// <summary>
        /// Ratio of content width to content height, not of the whole window.
        /// </summary>
        public float ContentAspectRatio
        {
            //Widescreen is (1.777) , Fullscreen is (1.3333)
            get { return 1.416f; }
        }

        public bool Disabled
        {
            get { return ((prCapabilities & Capability.Disabled) != 0);}
        }

        /// <summary>
        /// The first call records each content control's Enabled state, and later calls restore it,
        /// undoing OnDeactivation. Resize state is cleared so a drag interrupted by deactivation
        /// does not carry over.
        /// </summary>
        public virtual void OnActivation()
        {
            if (prControlIsEnabled == null)
            {
                prControlIsEnabled = new Dictionary<Control, bool>();
                foreach(Control lControl in ContentArea.Controls)
                {
                    prControlIsEnabled.Add(lControl, lControl.Enabled);
                }
            }
            //Re-enable each control to it's prior state.
            else
            {
                foreach(Control lControl in prControlIsEnabled.Keys)
                {
                    lControl.Enabled = prControlIsEnabled[lControl];
                }
            }

            //Reset variables to their defaults.
            prResizeAvailable  = false;
            prCurrentResizeDir = Direction.N;
            prResizeActive     = false;

            //Refresh window appearance.
            CreateBackBuffer();
            Invalidate();
        }

        /// <summary>
        /// Disables only the controls recorded by OnActivation. Before the first activation nothing
        /// is disabled.
        /// </summary>
        public virtual void OnDeactivation()
        {
            if (prControlIsEnabled != null)
            {
                foreach (Control lControl in prControlIsEnabled.Keys)
                {
                    lControl.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Goes through the SubCaption setter so the header is redrawn.
        /// </summary>
        public virtual void ClearContent()
        {
            SubCaption = "";
        }

		//------------------------------------------------Window painting methods.---------------------------------------

        public void CreateBackBuffer()
        {
            // Enforces the minimum size, then reallocates the back buffer at the current size and
            // draws the frame into it. Setting Width or Height raises Resize, which calls back
            // into this method, so the size check comes before the buffer is touched.
            bool lWidthReset = false, lHeightReset = false;

            //Ensure that the user doesn't scale down too much.
            int lNewHeight = CalculateHeightFromWidth(MinWidth);
            // Example: with borders 10 and 45 and ratio 1.416, the 240 minimum gives round(230 /
            // 1.416) + 45 = 162 + 45 = 207.
            if (Width < MinWidth)
            {
                Width = MinWidth;
                Height = lNewHeight;
                lWidthReset = true;
                lHeightReset = true;
            }

            // Paint takes the same lock before rendering from this buffer.
            lock (this)
            {
                if (prBufferedGraphics != null)
                {
                    prBufferedGraphics.Dispose();
                }
                prBufferedGraphicsMgr = BufferedGraphicsManager.Current;
                // Sized to the current DisplayRectangle, which is why every size change must
                // rebuild it.
                // The buffer is rendered onto the paint event's Graphics, so the one it was made
                // compatible with is disposed at once.
                using (Graphics lTargetGraphics = CreateGraphics())
                {
                    prBufferedGraphics = prBufferedGraphicsMgr.Allocate(lTargetGraphics, DisplayRectangle);
                }
                prBufferedGraphics.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                DrawWindow(prBufferedGraphics.Graphics, lWidthReset, lHeightReset);
            }
        }

        //Note this has to round to an INT, else individual pixel widths are lost.
        public int CalculateHeightFromWidth(int aWidth)
        {
            // Example: width 297 with borders 10 and 45 gives round(287 / 1.416) + 45 = 203 + 45 =
            // 248.
            return ((int)Math.Round((((aWidth - prBorderWidth) * (1f / ContentAspectRatio))))) + prBorderHeight;
        }

        public int CalculateWidthFromHeight(int aHeight)
        {
            // Inverse of CalculateHeightFromWidth. Height 185 gives round(140 * 1.416) + 10 = 198
            // + 10 = 208. Both directions round, so a round trip can drift by a pixel.
            return ((int)Math.Round(((aHeight - prBorderHeight) * ContentAspectRatio))) + prBorderWidth;
        }


        public virtual void OnContainerResize(Panel aContainer)
        {
            //Overridden to perform actions on container resize.
        }

		/// <summary>
		/// Only copies the prepared buffer; all drawing happens in CreateBackBuffer.
		/// </summary>
		private void FloatingWindow_Paint(object aSender, PaintEventArgs aPaintEventArgs)
		{
			lock(this)
			{
                prBufferedGraphics.Render(aPaintEventArgs.Graphics);
			}
		}

        private void FloatingWindow_Resize(object sender, EventArgs e)
        {
            CreateBackBuffer();
            // Passing true also repaints the child panels, whose transparent backgrounds show the
            // new frame.
            Invalidate(true);
        }

        protected override void OnVisibleChanged(EventArgs aEventArgs)
        {
            base.OnVisibleChanged(aEventArgs);
            // Rebuilt each time the panel is shown, before its first visible paint.
            if (Visible)
            {
                CreateBackBuffer();
                Invalidate(true);
            }
        }

		//---------------------------------------------Window manipulation methods.---------------------------------------
        private void ProcessCapabilities()
        {
            if ((prCapabilities & Capability.Resizable) != 0)
            {
                prResizeEnabled = true;
            }
            else
            {
                prResizeEnabled = false;
            }
        }

        //Header area and header text mouse up/down handlers. Used for window dragging.
        private void AttachEventHandlers()
        {
            HeaderArea.MouseDown += new MouseEventHandler(HeaderArea_MouseDown);
            HeaderArea.MouseMove += new MouseEventHandler(HeaderArea_MouseMove);
            HeaderArea.MouseUp += new MouseEventHandler(HeaderArea_MouseUp);

            // Resize handling listens on Main, not on this control. Main is docked to fill, so it
            // receives the mouse events over the border.
            Main.MouseDown += new MouseEventHandler(Main_MouseDown);
            Main.MouseUp +=new MouseEventHandler(Main_MouseUp);
            Main.MouseMove +=new MouseEventHandler(Main_MouseMove);
            Main.MouseLeave += new EventHandler(this.Main_MouseLeave);
         }

        //Sets a flag which tells the [whole] doc to respond to mouse drag events.
        private void Main_MouseDown(object aSender, MouseEventArgs aEventArgs)
        {
            // A resize starts only if the last mouse move put the cursor within 5 px of an edge
            // and no resize is already running.
            if (prResizeEnabled && prResizeAvailable && !prResizeActive)
            {
                StartResizeDrag();
            }
        }

        //Resets the flag which allows reader to respond to mouse drag events.
        private void Main_MouseUp(object aSender, MouseEventArgs aEventArgs)
        {
            if (prResizeEnabled && prResizeActive)
            {
                EndResizeDrag();
            }
        }

        //Needs to be perpetually checking the mouse to see if it's near any of the edges.
        private void Main_MouseMove(object aSender, MouseEventArgs aEventArgs)
        {
            // While resizing, every move resizes. Otherwise the move only updates the edge cursor
            // and the resize direction.
            if (prResizeEnabled && prResizeActive)
            {
                ContinueResizeDrag();
            }
            // Not resizing yet, but the cursor may be near an edge
            else if (prResizeEnabled)
            {
                EnableResizeCursor(aEventArgs.X, aEventArgs.Y);
            }
            //Only enable the resize cursor when the Resize cap has been enabled.
        }

        private void Main_MouseLeave(object sender, EventArgs e)
        {
            //Just in case one of the mouse up/down events don't fire.
            Cursor = Cursors.Default;
            // Any resize in progress ends here as well as on mouse up, restoring the content area.
            prResizeAvailable = false;
            if (prResizeActive)
            {
                EndResizeDrag();
            }
        }

        //------------------------------------Drag header subhandlers.----------------------------------
        private void HeaderArea_MouseDown(object aSender, MouseEventArgs aEventArgs)
        {
            StartHeaderDrag();
        }

        private void HeaderArea_MouseMove(object aSender, MouseEventArgs aEventArgs)
        {
            ContinueHeaderDrag();
        }

        private void HeaderArea_MouseUp(object aSender, MouseEventArgs aEventArgs)
        {
            EndHeaderDrag();
        }

        private void WindowCaption_MouseDown(object aSender, MouseEventArgs aEventArgs)
        {
            StartHeaderDrag();
        }

        private void WindowCaption_MouseMove(object aSender, MouseEventArgs aEventArgs)
        {
            ContinueHeaderDrag();
        }

        private void WindowCaption_MouseUp(object aSender, MouseEventArgs aEventArgs)
        {
            EndHeaderDrag();
        }

        private void StartHeaderDrag()
        {
            if (!prHeaderDragActive)
            {
                // Positions use Cursor.Position in screen coordinates. Moving the panel would
                // shift a client-coordinate reference point under the cursor.
                BringToFront();
                prLastMouseLocation = Cursor.Position;
                prHeaderDragActive = true;
            }
        }

        private void ContinueHeaderDrag()
        {
            if (prHeaderDragActive)
            {
                Point lCurrentLocation = Cursor.Position;
                // Requires a parent. Dragging a panel that has not been added to a container fails
                // here.
                Point lParentRelativeLocation = Parent.PointToClient(lCurrentLocation);
                // Movement applies only while the cursor is right of and below the parent's
                // top-left corner. The last location is not updated meanwhile, so the whole delta
                // is applied once the cursor comes back.
                if ((lParentRelativeLocation.X > 0) && (lParentRelativeLocation.Y > 0))
                {
                    Left += lCurrentLocation.X - prLastMouseLocation.X;
                    Top += lCurrentLocation.Y - prLastMouseLocation.Y;
                    prLastMouseLocation = lCurrentLocation;
                    //Redraw the whole div, so that no trails are left behind.
                    Parent.Invalidate();
                }
            }
        }

        private void EndHeaderDrag()
        {
            if (prHeaderDragActive)
            {
                prHeaderDragActive = false;
            }
        }

        //----------------------------------------Resize subhandlers.---------------------------------------------
        private void EnableResizeCursor(int aCursorX, int aCursorY)
        {
            // Distances in Main coordinates from the cursor to the left, right and bottom edges.
            // The top is never a resize edge, which leaves the header free for dragging. Corners
            // are tested first so they win over single edges.
            int lWest    = aCursorX;
            int lEast    = Main.Width  - aCursorX;
            int lSouth   = Main.Height - aCursorY;
            
            // The 5 px threshold equals Main's padding and the drawn border width, so the cursor
            // must be over the border.
            if (lWest < 5 && lSouth < 5)
            {
                Cursor = System.Windows.Forms.Cursors.SizeNESW;
                prResizeAvailable = true;
                prCurrentResizeDir = Direction.SW;
            }
            else if (lEast < 5 && lSouth < 5)
            {
                Cursor = System.Windows.Forms.Cursors.SizeNWSE;
                prResizeAvailable = true;
                prCurrentResizeDir = Direction.SE;
            }
            else if (lWest < 5)
            {
                Cursor = System.Windows.Forms.Cursors.SizeWE;
                prResizeAvailable = true;
                prCurrentResizeDir = Direction.W;
            }
            else if (lEast < 5) 
            {
                Cursor = System.Windows.Forms.Cursors.SizeWE;
                prResizeAvailable = true;
                prCurrentResizeDir = Direction.E;
            }
            else if (lSouth < 5)
            {
                Cursor = System.Windows.Forms.Cursors.SizeNS;
                prResizeAvailable = true;
                prCurrentResizeDir = Direction.S;
            }
            else
            {
                // No special edge cursor needed
                prResizeAvailable = false;
            }
        }

        /// <summary>
        /// Swaps the real content for an empty panel in the background colour, so content controls
        /// stay hidden and are not laid out during a resize.
        /// </summary>
        public void SetDummyContentAreaVisible(bool aVisible)
        {
            ContentArea.Visible = !aVisible;
            DummyContentArea.BackColor = prBackgroundColour;
            DummyContentArea.Visible = aVisible;
        }

        private void StartResizeDrag()
        {
            BringToFront();
            prResizeActive = true;
            SetDummyContentAreaVisible(true);
        }

        /// <summary>
        /// Compares MousePosition, in screen coordinates, with the dragged edge converted to screen
        /// coordinates. The difference is how far that edge moves. Width drives height for every
        /// side except S. Left, Top, Width and Height are assigned one by one at the end, and each
        /// size change raises Resize and rebuilds the back buffer.
        /// </summary>
        private void ContinueResizeDrag()
        {
            // suspend the window layout stuff while we're resizing
            HeaderArea.SuspendLayout();
            Main.SuspendLayout();
            SuspendLayout();

            // We'll need to modify these values to resize, and assign them back at the end
            Point pt = MousePosition;
            int curLeft = Left;
            int curTop = Top;
            int curWidth = Width;
            int curHeight = Height;

            switch (prCurrentResizeDir)
            {
                case Direction.SE:
                    {
                        // The mouse position relative to the top left of this window
                        Point relativePoint = PointToScreen(new Point(curWidth, curHeight));

                        // The difference between the X and Y position and the width and height of the window
                        int widthDiff = (pt.X - relativePoint.X);

                        // Resize!
                        if (widthDiff != 0)
                        {
                            // Height always follows from width here, so moving the corner only
                            // vertically changes nothing.
                            if ((curWidth + widthDiff) < MinWidth)
                                curWidth = MinWidth;
                            else
                                curWidth += widthDiff;

                            // Keep the aspect ratio
                            curHeight = CalculateHeightFromWidth(curWidth);
                        }
                    }
                    break;

                case Direction.SW:
                    {
                        // The mouse position relative to the top left of this window
                        Point relativePoint = PointToScreen(new Point(0, curHeight));

                        // The difference between the X position and the width of the window
                        int widthDiff = (pt.X - relativePoint.X);

                        // Resize!
                        if (widthDiff != 0)
                        {
                            // Moving the left edge shifts Left by the same amount, so the right
                            // edge stays put: a diff of -20 moves Left 20 px left and adds 20 to
                            // the width. When clamped, Left is unchanged and the right edge moves
                            // instead.
                            if ((curWidth - widthDiff) < MinWidth)
                                curWidth = MinWidth;
                            else
                            {
                                curLeft += widthDiff;
                                curWidth -= widthDiff;
                            }

                            // Keep the aspect ratio
                            curHeight = CalculateHeightFromWidth(curWidth);
                        }
                    }
                    break;

                case Direction.W:
                    {
                        // The mouse position relative to the top left of this window
                        Point relativePoint = PointToScreen(new Point(0, curHeight));

                        // The difference between the X position and the width of the window
                        int widthDiff = (pt.X - relativePoint.X);

                        // Resize!
                        if (widthDiff != 0)
                        {
                            if ((curWidth - widthDiff) < MinWidth)
                                curWidth = MinWidth;
                            else
                            {
                                curLeft += widthDiff;
                                curWidth -= widthDiff;
                            }

                            // Keep the aspect ratio
                            curHeight = CalculateHeightFromWidth(curWidth);
                        }
                    }
                    break;

                case Direction.E:
                    {
                        // The mouse position relative to the top left of this window
                        Point relativePoint = PointToScreen(new Point(curWidth, curHeight));

                        // The difference between the X and Y position and the width and height of the window
                        int widthDiff = (pt.X - relativePoint.X);

                        // Resize!
                        if (widthDiff != 0)
                        {
                            if ((curWidth + widthDiff) < MinWidth)
                                curWidth = MinWidth;
                            else
                                curWidth += widthDiff;

                            // Keep the aspect ratio
                            curHeight = CalculateHeightFromWidth(curWidth);
                        }
                    }
                    break;

                case Direction.S:
                    {
                        // The mouse position relative to the top left of this window
                        Point relativePoint = PointToScreen(new Point(curWidth, curHeight));

                        // The difference between the X and Y position and the width and height of the window
                        int heightDiff = (pt.Y - relativePoint.Y);
                        if (heightDiff != 0)
                        {
                            // Height drives width here. Below the height that MinWidth gives, the
                            // window snaps to MinWidth and that height.
                            if ((curHeight + heightDiff) < CalculateHeightFromWidth(MinWidth))
                            {
                                curWidth = MinWidth;
                                curHeight = CalculateHeightFromWidth(curWidth);
                            }
                            else
                            {
                                curHeight += heightDiff;
                                curWidth = CalculateWidthFromHeight(curHeight);
                            }
                        }
                    }
                    break;
            }

            // Re-assign our modified values
            Left = curLeft;
            Top = curTop;
            Width = curWidth;
            Height = curHeight;

            // Resume the window layout stuff now that we're done
            ResumeLayout();
            Main.ResumeLayout();
            HeaderArea.ResumeLayout();
        }

        private void EndResizeDrag()
        {
            // Restores the real content area, and its Fill docking fits it to the final size.
            prResizeActive = false;
            SetDummyContentAreaVisible(false);
        }

		//-------------------------------------------Paint methods.----------------------------------------------------
        private void InitialiseColours()
        {
            // Major, minor and caption colours are all set to the same green, so the border layers
            // and the header are drawn in one colour.
            prMajorBorderColour = Color.FromArgb(255, Color.FromArgb(18, 173, 43)); 
            prMinorBorderColour = Color.FromArgb(255, Color.FromArgb(18, 173, 43));
            prBackgroundColour  = Color.FromArgb(255, Color.White);
            prCaptionColour     = Color.FromArgb(255, Color.FromArgb(18, 173, 43));
        }

        //aWidthReset or aHeightReset are not used at present, but could be useful under diff. circumstances in the future
        private void DrawWindow(Graphics aGraphics, bool aWidthReset, bool aHeightReset)
        {
            // Suspend our various layouts since they try and make modifications that aren't allowed in this context
            HeaderArea.SuspendLayout();
            Main.SuspendLayout();
            SuspendLayout();

            // Draw order matters. The border pass fills the whole interior with the background,
            // then the header and separator are painted over it. The separator rectangle sits
            // directly below the header, inside Main's padding.
            SolidBrush lWindowBackgroundBrush = new SolidBrush(prBackgroundColour);
            SolidBrush lMajorBorderBrush = new SolidBrush(prMajorBorderColour);
            SolidBrush lMinorBorderBrush = new SolidBrush(prMinorBorderColour);
            SolidBrush lCaptionBackgroundBrush = new SolidBrush(prCaptionColour);
            
            //Get our rectangle for the outside window border
            Rectangle lWindowRectangle = ClientRectangle;

            //Paint the windows outer border, with the background color
            PaintWindowBorder(aGraphics, lWindowRectangle, lMajorBorderBrush, lMinorBorderBrush, lWindowBackgroundBrush);

            //Get our rectangle for the windows caption/header
            lWindowRectangle = new Rectangle(ClientRectangle.Left + Main.Padding.Left, ClientRectangle.Top + Main.Padding.Top, ClientRectangle.Width - (Main.Padding.Left + Main.Padding.Right), HeaderArea.Height);

            //We paint the title bar directly onto the background of the window itself
            //Because this saves us having to do any messy color caluclations
            PaintWindowHeader(aGraphics, lWindowRectangle, lCaptionBackgroundBrush, lMajorBorderBrush, lMinorBorderBrush);

            //Get our rectangle for the windows seperator.
            lWindowRectangle = new Rectangle(ClientRectangle.Left + Main.Padding.Left, ClientRectangle.Top + Main.Padding.Top + HeaderArea.Height, ClientRectangle.Width - (Main.Padding.Left + Main.Padding.Right), Seperator.Height);

            //Start off by painting the seperator
            PaintSeperator(aGraphics, lWindowRectangle, lMajorBorderBrush, lMinorBorderBrush);

            lWindowBackgroundBrush.Dispose();
            lMajorBorderBrush.Dispose();
            lMinorBorderBrush.Dispose();
            lCaptionBackgroundBrush.Dispose();

            // Resume our layout stuff that we suspended earlier
            ResumeLayout();
            Main.ResumeLayout();
            HeaderArea.ResumeLayout();
        }

        /// <summary>
        /// Draws five 1 px outlines inset 0 to 4 px, the middle one in the major colour, then fills
        /// from 5 px inward to match Main's padding. Width and height drop by 1 first because
        /// DrawRectangle covers one pixel more than its size.
        /// </summary>
        private void PaintWindowBorder(Graphics aGraphics, Rectangle aDrawingArea, Brush aMajorBorderBrush, Brush aMinorBorderBrush, Brush aBackgroundBrush)
        {
            if (IsDisposed)
                return;

            //Do a scaling because the rectangle GRAPHICS object is annoying
            Rectangle lScaledDrawingArea = new Rectangle(aDrawingArea.Location, new Size(aDrawingArea.Size.Width - 1, aDrawingArea.Size.Height - 1));

            //Major border brush;
            Pen lMajorBorder = new Pen(aMajorBorderBrush);
            Pen lMinorBorder = new Pen(aMinorBorderBrush);

            //Paint the outside area in a minor border color
            aGraphics.DrawRectangle(lMinorBorder, lScaledDrawingArea); 

            //Paint another minor border color on the inside somewhere
            aGraphics.DrawRectangle(lMinorBorder, ContractRectangle(lScaledDrawingArea, 1));

            //Now paint a major border in the middle
            aGraphics.DrawRectangle(lMajorBorder, ContractRectangle(lScaledDrawingArea, 2));

            //Now another minor border color on the inside somewhere
            aGraphics.DrawRectangle(lMinorBorder, ContractRectangle(lScaledDrawingArea, 3));

            //And finally a second minor border
            aGraphics.DrawRectangle(lMinorBorder, ContractRectangle(lScaledDrawingArea, 4));

            lMajorBorder.Dispose();
            lMinorBorder.Dispose();

            //Paint the background color
            aGraphics.FillRectangle(aBackgroundBrush, ContractRectangle(aDrawingArea, 5));
        }

        /// <summary>
        /// Fills the strip in the minor colour. It then draws a band in the major colour, 2 px
        /// wider on each side and inset 2 px top and bottom. With the 5 px separator that band is
        /// the middle 1 px row.
        /// </summary>
        private void PaintSeperator(Graphics aGraphics, Rectangle aDrawingArea, Brush aMajorBorderBrush, Brush aMinorBorderBrush)
        {
            if (IsDisposed)
                return;

            //Paint it all minor border first
            aGraphics.FillRectangle(aMinorBorderBrush, aDrawingArea);

            //Paint the major border around it
            aDrawingArea = new Rectangle(aDrawingArea.Left - 2, aDrawingArea.Top + 2, aDrawingArea.Width + 4, aDrawingArea.Height - 4);
            aGraphics.FillRectangle(aMajorBorderBrush, aDrawingArea);
        }

        /// <summary>
        /// The caption is vertically centred on its measured height, wrapped to the header width.
        /// For example, a 24 px high caption in the 30 px header starts 3 px down. The sub-caption
        /// is right-aligned against the header's top edge.
        /// </summary>
        private void PaintWindowHeader(Graphics aGraphics, Rectangle aDrawingArea, Brush aCaptionBrush, Brush aMajorBorderBrush, Brush aMinorBorderBrush)
        {
            if (IsDisposed)
                return;

            //Set the text rendering hint to cleartype
            System.Drawing.Text.TextRenderingHint lOldHint = aGraphics.TextRenderingHint;
            // The hint is restored afterwards because this graphics object is the shared back
            // buffer.
            aGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            //Paint the title of the window
            aGraphics.FillRectangle(aCaptionBrush, aDrawingArea);

            //First figure out how high the text should be
            SizeF lCaptionSize = aGraphics.MeasureString(Caption, CaptionFont, HeaderArea.Width);
            float lNewHeight = (HeaderArea.Height - lCaptionSize.Height) / 2;

            //Paint the header text
            aGraphics.DrawString(Caption, prCaptionFont, Brushes.White, new PointF(aDrawingArea.Left, aDrawingArea.Top + lNewHeight));

            //Now figure out where the subcaption should be
            SizeF lSubCaptionSize = aGraphics.MeasureString(SubCaption, prSubCaptionFont);
            lNewHeight = HeaderArea.Height - lSubCaptionSize.Height;

            //Paint the subcaption, right-aligned at the top of the header
            aGraphics.DrawString(SubCaption, prSubCaptionFont, Brushes.White, new PointF(aDrawingArea.Left + (aDrawingArea.Width - lSubCaptionSize.Width), aDrawingArea.Top));

            //Reset the text rendering hint
            aGraphics.TextRenderingHint = lOldHint;
        }

        private void PaintWindowContentArea(Graphics aGraphics, Brush aMajorBorderBrush, Brush aMinorBorderBrush, Brush aBackgroundBrush)
        {
            if (IsDisposed)
                return;

            //First get the location of the content container relative to this window
            Rectangle lContainerLocation = ContentArea.RectangleToScreen(ContentArea.ClientRectangle);
            lContainerLocation = RectangleToClient(lContainerLocation);

            //Reduce the rectangle a bit for some reason
            lContainerLocation.Width -= 1;
            lContainerLocation.Height -= 1;

            //Paint it all minorBorder first
            aGraphics.FillRectangle(aMinorBorderBrush, lContainerLocation);

            //Paint the background area
            aGraphics.FillRectangle(aBackgroundBrush, ContractRectangle(lContainerLocation, 1));
        }

        //Simple resize rectangle method
        private Rectangle ContractRectangle(Rectangle aRect, int aPixels)
        {
            // Shrinks by aPixels on every side: {0,0,100,50} contracted by 2 gives {2,2,96,46}.
            // Values over half the size give negative width or height.
            return new Rectangle(aRect.Left + aPixels, aRect.Top + aPixels, aRect.Width - (aPixels * 2), aRect.Height - (aPixels * 2));
        }

		//--------------------------------------------------Visual Studio Designer Stuff.-----------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            if (disposing)
            {
                // The back buffer and the caption fonts hold GDI resources of their own; they go
                // last, once the window can no longer draw.
                if (prBufferedGraphics != null)
                {
                    prBufferedGraphics.Dispose();
                }
                prCaptionFont.Dispose();
                prSubCaptionFont.Dispose();
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        protected Panel ContentArea;
        protected Panel HeaderArea;
        protected Panel Seperator;
        protected Panel Main;
        protected Panel DummyContentArea;

        /// <summary>
        /// Docking is applied from the last-added control first. HeaderArea, added last, takes the
        /// top, Seperator sits below it, and ContentArea and DummyContentArea share the rest, with
        /// only one of them visible.
        /// </summary>
        private void InitializeComponent()
        {
            ContentArea = new System.Windows.Forms.Panel();
            HeaderArea = new System.Windows.Forms.Panel();
            Seperator = new System.Windows.Forms.Panel();
            Main = new System.Windows.Forms.Panel();
            DummyContentArea = new System.Windows.Forms.Panel();

            Main.SuspendLayout();
            this.SuspendLayout();

            //
            //contentArea
            //
            ContentArea.BackColor = System.Drawing.Color.Transparent;
            ContentArea.Dock      = System.Windows.Forms.DockStyle.Fill;
            ContentArea.Location  = new System.Drawing.Point(5, 40);
            ContentArea.Name      = "ContentArea";
            ContentArea.Padding   = new System.Windows.Forms.Padding(2);
            ContentArea.Size      = new System.Drawing.Size(287, 140);
            ContentArea.TabIndex  = 3;

            //
            // headerArea
            //
            HeaderArea.BackColor = System.Drawing.Color.Transparent;
            HeaderArea.Dock      = System.Windows.Forms.DockStyle.Top;
            HeaderArea.Location  = new System.Drawing.Point(5, 5);
            HeaderArea.Margin    = new System.Windows.Forms.Padding(0);
            HeaderArea.Name      = "HeaderArea";
            HeaderArea.Padding   = new System.Windows.Forms.Padding(2);
            HeaderArea.Size      = new System.Drawing.Size(287, 30);
            HeaderArea.TabIndex  = 6;

            //
            // seperator
            //
            Seperator.Dock     = System.Windows.Forms.DockStyle.Top;
            Seperator.Location = new System.Drawing.Point(5, 35);
            Seperator.Name     = "Seperator";
            Seperator.Size     = new System.Drawing.Size(287, 5);
            Seperator.TabIndex = 2;

            //
            // main
            //
            Main.BackColor = System.Drawing.Color.Transparent;
            Main.Controls.Add(ContentArea);
            Main.Controls.Add(DummyContentArea);
            Main.Controls.Add(Seperator);
            Main.Controls.Add(HeaderArea);
            Main.Dock = System.Windows.Forms.DockStyle.Fill;
            Main.Location = new System.Drawing.Point(0, 0);
            Main.Name = "Main";
            Main.Padding = new System.Windows.Forms.Padding(5);
            Main.Size = new System.Drawing.Size(297, 185);
            Main.TabIndex = 7;

            //
            // dummyContentArea
            //
            DummyContentArea.BackColor = System.Drawing.Color.Transparent;
            DummyContentArea.Dock = System.Windows.Forms.DockStyle.Fill;
            DummyContentArea.Location = new System.Drawing.Point(5, 40);
            DummyContentArea.Name = "DummyContentArea";
            DummyContentArea.Padding = new System.Windows.Forms.Padding(2);
            DummyContentArea.Size = new System.Drawing.Size(287, 140);
            DummyContentArea.TabIndex = 7;
            DummyContentArea.Visible = false;

            //
            // floatingWindow
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(Main);
            Size = new System.Drawing.Size(297, 185);
            Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FloatingWindow";
            Paint +=new PaintEventHandler(FloatingWindow_Paint);
            Resize += new EventHandler(FloatingWindow_Resize);
            Main.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }

    /// <summary>
    /// Exposes the content and header panels as design surfaces, so controls can be dropped into
    /// them in the designer.
    /// </summary>
    public class ContentAreaDesigner : ControlDesigner
    {
        public override void Initialize(IComponent aComponent)
        {
            base.Initialize(aComponent);

            FloatingWindow lFloatingWindow = (FloatingWindow)aComponent;

            EnableDesignMode(lFloatingWindow.ContentContainer, "FloatingWindow");
            EnableDesignMode(lFloatingWindow.HeaderContainer, "FloatingWindow");
        }
    }
}
