#region Imports

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

#endregion

namespace Evvevia
{
    //Summary:
    //     A red banner that tells prospective buyers about the current discount and
    //     invites them to purchase. OnPaint lays out, by absolute coordinates, the
    //     offer pill, the wrapped headline, an optional expiry line with a clock
    //     glyph, and a rounded call-to-action button with a cart glyph.
    internal class ctlDiscountBanner : Control
    {
        private static int CornerRadius;

        private static int LeftPadding;

        private static int RightPadding;

        private static int ButtonWidth;

        private static int ButtonHeight;

        private static int TopPadding;

        private static int BottomPadding;

        private static int PillHeight;

        private static int PillToHeadlineGap;

        private static int HeadlineToExpiryGap;

        private static int ExpiryHeight;

        private static int TextToButtonGap;

        private static int MaxHeadlineLines;

        private Font _pillFont;

        private Font _headlineFont;

        private Font _subFont;

        private Font _buttonFont;

        private Rectangle _buttonBounds;

        private bool _buttonHot;

        private string _offerText;

        private string _headlineText;

        private string _expiryText;

        private string _buttonText;

        //
        //     The gradient drawn behind the banner (CSS #FF0037 to #C80541).
        private static readonly Color GradientStart = Color.FromArgb(255, 0, 55);

        //
        //     The gradient drawn behind the banner (CSS #FF0037 to #C80541).
        private static readonly Color GradientEnd = Color.FromArgb(200, 5, 65);

        private EventHandler _dealClicked;

        public ctlDiscountBanner()
        {
            _offerText = "Limited Time Offer";
            _headlineText = string.Empty;
            _expiryText = string.Empty;
            _buttonText = "Purchase to unlock discount code";
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Default;
            Size = new Size(760, 120);
            _pillFont = new Font(DefaultFont.FontFamily, 9f, FontStyle.Bold, GraphicsUnit.Point);
            _headlineFont = new Font(DefaultFont.FontFamily, 18f, FontStyle.Bold, GraphicsUnit.Point);
            _subFont = new Font(DefaultFont.FontFamily, 9.75f, FontStyle.Regular, GraphicsUnit.Point);
            _buttonFont = new Font(DefaultFont.FontFamily, 10f, FontStyle.Bold, GraphicsUnit.Point);
        }

        //Summary:
        //     Raised when the buyer left-clicks the banner.
        public event EventHandler DealClicked
        {
            // The add and remove accessors swap the delegate with compare-and-swap and retry until
            // no other thread has changed it in between, so subscribing never needs a lock.
            add
            {
                global::System.EventHandler eventHandler = _dealClicked;
                global::System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    global::System.EventHandler eventHandler3 = (global::System.EventHandler)global::System.Delegate.Combine(eventHandler2, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange(ref _dealClicked, eventHandler3, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                global::System.EventHandler eventHandler = _dealClicked;
                global::System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    global::System.EventHandler eventHandler3 = (global::System.EventHandler)global::System.Delegate.Remove(eventHandler2, value);
                    eventHandler = global::System.Threading.Interlocked.CompareExchange(ref _dealClicked, eventHandler3, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        //Summary:
        //     The badge caption shown on the pill.
        public string OfferText
        {
            get
            {
                return _offerText;
            }
            set
            {
                _offerText = ((value != null) ? value : string.Empty);
                Invalidate();
            }
        }

        //Summary:
        //     The headline that states the offer.
        public string HeadlineText
        {
            get
            {
                return _headlineText;
            }
            set
            {
                _headlineText = ((value != null) ? value : string.Empty);
                Invalidate();
            }
        }

        //Summary:
        //     The free-form expiry line; nothing is drawn for it when empty.
        public string ExpiryText
        {
            get
            {
                return _expiryText;
            }
            set
            {
                _expiryText = ((value != null) ? value : string.Empty);
                Invalidate();
            }
        }

        //Summary:
        //     The text of the call-to-action button.
        public string ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                _buttonText = ((value != null) ? value : string.Empty);
                Invalidate();
            }
        }

        //Summary:
        //     Raises the System.Windows.Forms.Control.Paint event.
        //Parameters:
        //   e:
        //     A System.Windows.Forms.PaintEventArgs that provides the data for the event.
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            // One pixel is taken off the width and height so the right and bottom edges of the
            // rounded outline fall inside the client area.
            Rectangle rectangle = new Rectangle(0, 0, Width - 1, Height - 1);
            // A collapsed control (width or height of 1 or less) draws nothing; the gradient brush
            // needs a non-empty rectangle.
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return;
            }
            using (GraphicsPath path = CreateRoundedPath(rectangle, 14))
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(rectangle, GradientStart, GradientEnd, LinearGradientMode.ForwardDiagonal))
                {
                    graphics.FillPath(brush, path);
                }
            }
            // Button is 260x44, 28 px from the right edge and vertically centred; at the default
            // 760x120 it lands at (472, 38). The bounds are kept for hit-testing in the mouse
            // handlers, so they only change when a paint runs.
            _buttonBounds = new Rectangle(Width - 28 - 260, (Height - 44) / 2, 260, 44);
            // Right edge of the text column, leaving a 28 px gap before the button.
            int num = _buttonBounds.Left - 28;
            bool num2 = !string.IsNullOrEmpty(_expiryText);
            // Headline width: the column minus the 28 px left margin; kept at 1 or more so
            // measuring never gets a zero or negative width. At 760 wide this is 444 - 24 = 420.
            int num3 = Math.Max(1, num - 24);
            int num4 = MeasureHeadlineHeight(graphics, num3);
            // Text block height: 26 px pill plus 10 px gap (36) plus the headline; the expiry line
            // adds its 6 px gap and 24 px row (30). The same sums are used in GetPreferredHeight,
            // so the two must change together.
            int num5 = 36 + num4;
            if (num2)
            {
                num5 += 30;
            }
            // Centres the text block vertically but never starts it above 6 px, so a block taller
            // than the control overflows at the bottom instead of the top.
            int num6 = Math.Max(6, (Height - num5) / 2);
            if (false == string.IsNullOrEmpty(_offerText))
            {
                SizeF sizeF = graphics.MeasureString(_offerText, _pillFont);
                // The pill fits the measured caption plus 20 px on each side and is 26 px tall; a
                // radius of half the height gives round ends.
                Rectangle rectangle2 = new Rectangle(28, num6, (int)Math.Ceiling(sizeF.Width) + 40, 26);
                using (GraphicsPath path2 = CreateRoundedPath(rectangle2, rectangle2.Height / 2))
                {
                    using (SolidBrush brush2 = new SolidBrush(Color.FromArgb(63, 0, 0, 9)))
                    {
                        graphics.FillPath(brush2, path2);
                    }
                }
                using (StringFormat format = CreateCenteredFormat())
                {
                    using (SolidBrush brush3 = new SolidBrush(Color.White))
                    {
                        graphics.DrawString(_offerText, _pillFont, brush3, rectangle2, format);
                    }
                }
            }
            // Headline starts below the 26 px pill and a 10 px gap, even when no pill is drawn, so
            // the layout does not shift when OfferText is empty.
            int num7 = num6 + 26 + 10;
            using (SolidBrush brush4 = new SolidBrush(Color.White))
            {
                using (StringFormat format2 = CreateMultiLineFormat())
                {
                    // The headline box is capped at the measured height, so text beyond two lines
                    // is cut off with an ellipsis.
                    Rectangle layoutRectangle = new Rectangle(28, num7, num3, num4);
                    graphics.DrawString(_headlineText, _headlineFont, brush4, layoutRectangle, format2);
                    if (num2)
                    {
                        int num8 = num7 + num4 + 6;
                        // The expiry text starts at x = 64, leaving room for the 16 px clock drawn
                        // at x = 28; its width shrinks by the same 36 px and is kept at 0 or more.
                        Rectangle layoutRectangle2 = new Rectangle(64, num8, Math.Max(0, num3 - 36), 24);
                        using (SolidBrush brush5 = new SolidBrush(Color.FromArgb(230, 255, 242, 214)))
                        {
                            graphics.DrawString(_expiryText, _subFont, brush5, layoutRectangle2, format2);
                        }
                        // The clock is drawn 2 px below the text top so it lines up with the first
                        // text line.
                        DrawClockGlyph(graphics, new Rectangle(28, num8 + 2, 16, 16));
                    }
                }
            }
            // Drawn last so the button sits above the gradient.
            DrawCallToActionButton(graphics);
        }

        //Summary:
        //     Measures the height required to lay the headline out, with a cap of two
        //     lines and a minimum of one line.
        //Parameters:
        //   g:
        //     The graphics surface used to measure text.
        //
        //   availableWidth:
        //     The width available to the headline, in pixels.
        //Returns:
        //     The headline height in pixels; never less than one line.
        private int MeasureHeadlineHeight(Graphics g, int availableWidth)
        {
            // An empty headline still reserves one line, so the banner height does not jump when
            // text is added.
            int height = _headlineFont.Height;
            if (string.IsNullOrEmpty(_headlineText))
            {
                return height;
            }
            using (StringFormat stringFormat = CreateMultiLineFormat())
            {
                // The layout box is four lines tall, so the measured height is not cut short by
                // the box before it is clamped to two lines below.
                SizeF sizeF = g.MeasureString(_headlineText, _headlineFont, new SizeF(availableWidth, 3 * height + height), stringFormat);
                // The tiny subtraction keeps a height that is an exact multiple of a line from
                // rounding up: 2.0 lines gives 2, but 2.01 gives 3, which is then clamped to 2.
                int num = Math.Max(1, (int)Math.Ceiling(sizeF.Height / height - 10E-10));
                if (num > 2)
                {
                    num = 2;
                }
                return num * height;
            }
        }

        //Summary:
        //     Returns the height the control wants at a caller-supplied width.
        //Parameters:
        //   width:
        //     The width available to the banner, in pixels.
        //Returns:
        //     The preferred height in pixels.
        //Remarks:
        //     The height grows as the headline wraps onto a second line and when an
        //     expiry line is shown.
        public int GetPreferredHeight(int width)
        {
            // Mirrors the headline width in OnPaint: 28 px left margin, 28 px gap, 260 px button,
            // 24 px, and the 28 px right margin taken from the width. At 760 wide this is 420.
            int availableWidth = Math.Max(1, width - 28 - 28 - 260 - 24);
            int num;
            // Measures with this control's own Graphics, so the result follows its current DPI and
            // fonts.
            using (Graphics g = CreateGraphics())
            {
                num = MeasureHeadlineHeight(g, availableWidth);
            }
            int num2 = 36 + num;
            if (!string.IsNullOrEmpty(_expiryText))
            {
                num2 += 30;
            }
            // Adds 72 px of padding plus 12 px more around the text block, and never returns less
            // than the default 120. For example, a 30 px headline with an expiry line gives 36 +
            // 30 + 30 = 96, then 72 + 96 + 12 = 180.
            return Math.Max(72 + num2 + 12, 120);
        }

        //Summary:
        //     Draws the purchase button at _buttonBounds: a rounded fill that changes
        //     colour while the pointer is over it, and a centred cart glyph followed
        //     by the label.
        //Parameters:
        //   g:
        //     The graphics surface to draw into.
        private void DrawCallToActionButton(Graphics g)
        {
            // Nothing is drawn before the first paint has set the bounds, or when they are empty.
            if (_buttonBounds.Width <= 0 || _buttonBounds.Height <= 0)
            {
                return;
            }
            using (GraphicsPath path = CreateRoundedPath(_buttonBounds, _buttonBounds.Height / 2))
            {
                // The hover colour replaces the white fill while the pointer is over the button;
                // the label colour stays the same.
                using (SolidBrush brush = new SolidBrush(_buttonHot ? Color.FromArgb(233, 9, 66) : Color.White))
                {
                    g.FillPath(brush, path);
                }
            }
            Color color = Color.FromArgb(63, 0, 9);
            using (StringFormat format = CreateSingleLineFormat())
            {
                SizeF sizeF = g.MeasureString(_buttonText, _buttonFont);
                float num = 5 + sizeF.Width;
                // Centres the glyph and label as a group using the measured text width plus 5 px.
                float num2 = _buttonBounds.Left + (_buttonBounds.Width - num) / 2f;
                float num3 = (float)_buttonBounds.Top + (float)_buttonBounds.Height / 2f;
                // The 8x7 glyph box is moved up 4 px from the button's centre line so it sits
                // level with the text.
                DrawCartGlyph(g, color, new RectangleF(num2, num3 - 4f, 8f, 7f));
                using (SolidBrush brush2 = new SolidBrush(color))
                {
                    // The label starts 24 px right of the glyph's left edge and is centred on the
                    // button's middle line.
                    g.DrawString(_buttonText, _buttonFont, brush2, new PointF(num2 + 24f, num3 - sizeF.Height / 2f), format);
                }
            }
        }

        //Summary:
        //     Strokes a cart glyph — a handle line, the basket outline and two wheel
        //     dots — inside rect.
        //Parameters:
        //   g:
        //     The graphics surface to draw into.
        //
        //   colour:
        //     The stroke and wheel colour.
        //
        //   rect:
        //     The bounding box the glyph is laid out in.
        private static void DrawCartGlyph(Graphics g, Color colour, RectangleF rect)
        {
            // The round caps and joins keep the small strokes from looking jagged at this size.
            Pen pen = new Pen(colour, 1.45f);
            try
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;
                float num = rect.Left + 1.12f;
                float num2 = rect.Top + 1.4f;
                float num3 = rect.Right;
                float num4 = rect.Bottom - 0.56f;
                // The short diagonal from the box corner to the basket's top-left corner is the
                // handle.
                g.DrawLine(pen, rect.Left, rect.Top, num, num2);
                PointF[] fpoint = new PointF[4];
                fpoint[0] = new PointF(num, num2);
                fpoint[1] = new PointF(num3, num2);
                // The bottom edge is slightly narrower than the top, so the basket tapers.
                fpoint[2] = new PointF(num3 - 0.48f, num4);
                fpoint[3] = new PointF(num + 0.64f, num4);
                PointF[] array = fpoint;
                g.DrawPolygon(pen, array);
            }
            finally
            {
                if (pen != null)
                {
                    ((IDisposable)pen).Dispose();
                }
            }
            using (SolidBrush brush = new SolidBrush(colour))
            {
                // Both wheels are 1.44x1.4 px and sit 2.8 px above the bottom of the box, under
                // the basket.
                g.FillEllipse(brush, rect.Left + 5.92f, rect.Bottom - 2.8f, 1.44f, 1.4f);
                g.FillEllipse(brush, rect.Right - 3.52f, rect.Bottom - 2.8f, 1.44f, 1.4f);
            }
        }

        //Summary:
        //     Strokes the clock glyph used to mark the expiry line: a circle with one
        //     hand pointing to 12 o'clock and one to 3 o'clock.
        //Parameters:
        //   g:
        //     The graphics surface to draw into.
        //
        //   rect:
        //     The bounding box of the clock face.
        private static void DrawClockGlyph(Graphics g, Rectangle rect)
        {
            // Uses the same translucent cream as the expiry text, so the icon matches its label.
            Pen pen = new Pen(Color.FromArgb(230, 255, 242, 214), 1.4f);
            try
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                g.DrawEllipse(pen, rect);
                float num = (float)rect.Left + (float)rect.Width / 2f;
                float num2 = (float)rect.Top + (float)rect.Height / 2f;
                // The 12 o'clock hand is 22.5% of the height and the 3 o'clock hand is 27.5% of
                // the width, both starting at the centre.
                g.DrawLine(pen, num, num2, num, num2 - (float)rect.Height * 0.225f);
                g.DrawLine(pen, num, num2, num + (float)rect.Width * 0.275f, num2);
            }
            finally
            {
                if (pen != null)
                {
                    ((IDisposable)pen).Dispose();
                }
            }
        }

        //Summary:
        //     Builds a rounded-rectangle path. When the radius is not positive or the
        //     corners would not fit inside the bounds, a plain rectangle path is
        //     returned instead.
        //Parameters:
        //   bounds:
        //     The rectangle to round the corners of.
        //
        //   radius:
        //     The corner radius in pixels.
        //Returns:
        //     A new GraphicsPath for the rounded rectangle.
        private static GraphicsPath CreateRoundedPath(Rectangle bounds, int radius)
        {
            GraphicsPath graphicsPath = new GraphicsPath();
            int num = radius * 2;
            // The path falls back to a plain rectangle when the corner diameter does not fit
            // strictly inside the bounds, so the arcs never overlap. A 26 px pill with radius 13
            // has diameter 26, which is not less than 26, so the pill is drawn as a square-ended
            // rectangle.
            if (num <= 0 || bounds.Width <= num || bounds.Height <= num)
            {
                graphicsPath.AddRectangle(bounds);
                return graphicsPath;
            }
            // The arcs run clockwise from the top-left corner; CloseFigure then draws the straight
            // edges between them.
            graphicsPath.AddArc(bounds.Left, bounds.Top, num, num, 180f, 90f);
            graphicsPath.AddArc(bounds.Right - num, bounds.Top, num, num, 270f, 90f);
            graphicsPath.AddArc(bounds.Right - num, bounds.Bottom - num, num, num, 0f, 90f);
            graphicsPath.AddArc(bounds.Left, bounds.Bottom - num, num, num, 90f, 90f);
            graphicsPath.CloseFigure();
            return graphicsPath;
        }

        //Summary:
        //     StringFormat for the pill label: ellipsized, centered on both axes.
        private static StringFormat CreateCenteredFormat()
        {
            // NoClip lets the glyphs draw past the layout rectangle, while the ellipsis still
            // applies when the text is wider than the box.
            return new StringFormat(StringFormatFlags.NoClip)
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
            };
        }

        //Summary:
        //     StringFormat for the single-line button label: ellipsized, left-aligned,
        //     vertically centered.
        private static StringFormat CreateSingleLineFormat()
        {
            return new StringFormat(StringFormatFlags.NoClip)
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter
            };
        }

        //Summary:
        //     StringFormat for the multi-line headline and expiry text: ellipsized,
        //     left-aligned at the top.
        private static StringFormat CreateMultiLineFormat()
        {
            return new StringFormat(StringFormatFlags.NoClip)
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Near,
                Trimming = StringTrimming.EllipsisCharacter
            };
        }

        //Summary:
        //     Raises the System.Windows.Forms.Control.MouseMove event.
        //Parameters:
        //   e:
        //     A System.Windows.Forms.MouseEventArgs that provides the data for the event.
        //Remarks:
        //     Entering or leaving the call-to-action button toggles its hover state,
        //     swaps the cursor between hand and default and repaints the button.
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Hit-testing uses the bounds from the last paint.
            bool flag = _buttonBounds.Contains(e.Location);
            // Only a change of hover state updates the cursor and repaints, so ordinary mouse
            // movement costs nothing.
            if (flag != _buttonHot)
            {
                _buttonHot = flag;
                Cursor = (flag ? Cursors.Hand : Cursors.Default);
                // Repaints only the button area; the gradient behind it comes from the same paint
                // pass.
                Invalidate(_buttonBounds);
            }
        }

        //Summary:
        //     Raises the System.Windows.Forms.Control.MouseLeave event.
        //Parameters:
        //   e:
        //     A System.EventArgs that provides the data for the event.
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears the hover state when the pointer leaves the control, because no MouseMove
            // event arrives once it is outside.
            if (_buttonHot)
            {
                _buttonHot = false;
                Cursor = Cursors.Default;
                Invalidate(_buttonBounds);
            }
        }

        //Summary:
        //     Raises the System.Windows.Forms.Control.MouseClick event.
        //Parameters:
        //   e:
        //     A System.Windows.Forms.MouseEventArgs that provides the data for the event.
        //Remarks:
        //     A left click anywhere on the banner raises DealClicked.
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Any left click on the banner raises the event, including clicks outside the button.
            // Other mouse buttons are ignored.
            if (e.Button == MouseButtons.Left && _dealClicked != null)
            {
                _dealClicked(this, EventArgs.Empty);
            }
        }

        //Summary:
        //     Releases the resources used by the control.
        //Parameters:
        //   disposing:
        //     true to release both managed and unmanaged resources; false to release
        //     only unmanaged resources.
        protected override void Dispose(bool disposing)
        {
            // The fonts are created in the constructor and owned by this control, so they are
            // disposed here; setting them to null makes a second Dispose call harmless.
            if (disposing)
            {
                if (_pillFont != null)
                {
                    _pillFont.Dispose();
                    _pillFont = null;
                }
                if (_headlineFont != null)
                {
                    _headlineFont.Dispose();
                    _headlineFont = null;
                }
                if (_subFont != null)
                {
                    _subFont.Dispose();
                    _subFont = null;
                }
                if (_buttonFont != null)
                {
                    _buttonFont.Dispose();
                    _buttonFont = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
