/*
 * Paints a ToolTip itself so that it can switch between a dark palette and the system tooltip
 * colours. The constructor turns on owner drawing and hooks the Draw event. Each paint picks back,
 * text and border colours from the fields according to IsDarkModeEnabled, then runs either the
 * rectangular or the balloon routine. Both routines follow the same layout: fill and outline the
 * shape, draw an optional half-size icon that pushes the text right, draw an optional bold title
 * that pushes the text down, then render the body text in the space left.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Evvevia.Third_Party_controls.DarkUI.Controls
{
    /// <summary>
    /// Custom ToolTip with dark mode support.
    /// </summary>
    public class DarkToolTip : ToolTip
    {
        private bool _isDarkModeEnabled;
        private Color _darkBackColor;
        private Color _darkForeColor;
        private Color _darkBorderColor;

        // Default light mode colors (from system defaults)
        private Color _lightBackColor;
        /// <summary>
        /// The light palette is read from SystemColors once, in the constructor, and has no
        /// setters.
        /// </summary>
        private Color _lightForeColor;
        private Color _lightBorderColor;

        public DarkToolTip()
        {
            _darkBackColor = Config.Colors.LightBackground;
            _darkForeColor = Config.Colors.LightText;
            _darkBorderColor = Config.Colors.GreySelection;

            _lightBackColor = SystemColors.Info;
            _lightForeColor = SystemColors.InfoText;
            _lightBorderColor = SystemColors.WindowFrame;

            // Without OwnerDraw the Draw event is not raised and the base class paints the
            // tooltip, so none of the custom colours would show.
            OwnerDraw = true;
            Draw += DarkToolTip_Draw;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so colours and drawing are set up before the
        /// tooltip joins the container. A null container is skipped; a given container disposes
        /// this component along with itself.
        /// </summary>
        public DarkToolTip(IContainer cont)
            : this()
        {
            if (cont != null)
            {
                cont.Add(this);
            }
        }

        /// <summary>
        /// Gets or sets whether dark mode is enabled.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("Gets or sets whether dark mode is enabled.")]
        public bool IsDarkModeEnabled
        {
            get { return _isDarkModeEnabled; }
            set
            {
                // Setting the same value again does nothing; a real change copies the chosen
                // palette into BackColor and ForeColor.
                if (_isDarkModeEnabled != value)
                {
                    _isDarkModeEnabled = value;
                    UpdateColors();
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color used in dark mode.
        /// </summary>
        [Category("Appearance - Dark Mode")]
        [Description("Gets or sets the background color used in dark mode.")]
        public Color DarkBackColor
        {
            get { return _darkBackColor; }
            set
            {
                _darkBackColor = value;
                // In light mode the new colour is only stored, and it takes effect once dark mode
                // is switched on.
                if (_isDarkModeEnabled)
                {
                    UpdateColors();
                }
            }
        }

        /// <summary>
        /// Gets or sets the foreground color used in dark mode.
        /// </summary>
        [Category("Appearance - Dark Mode")]
        [Description("Gets or sets the foreground color used in dark mode.")]
        public Color DarkForeColor
        {
            get { return _darkForeColor; }
            set
            {
                _darkForeColor = value;
                if (_isDarkModeEnabled)
                {
                    UpdateColors();
                }
            }
        }

        /// <summary>
        /// Gets or sets the border color used in dark mode.
        /// </summary>
        [Category("Appearance - Dark Mode")]
        [Description("Gets or sets the border color used in dark mode.")]
        public Color DarkBorderColor
        {
            get { return _darkBorderColor; }
            set
            {
                _darkBorderColor = value;
                if (_isDarkModeEnabled)
                {
                    UpdateColors();
                }
            }
        }

        /// <summary>
        /// Keeps the base BackColor and ForeColor in step with the mode; border colours are not
        /// part of this and are read only when painting.
        /// </summary>
        private void UpdateColors()
        {
            BackColor = _isDarkModeEnabled ? _darkBackColor : _lightBackColor;
            ForeColor = _isDarkModeEnabled ? _darkForeColor : _lightForeColor;
        }

        private void DarkToolTip_Draw(object sender, DrawToolTipEventArgs e)
        {
            if (IsBalloon)
            {
                DrawBalloonToolTip(e);
            }
            else
            {
                DrawStandardToolTip(e);
            }
        }

        private void DrawStandardToolTip(DrawToolTipEventArgs e)
        {
            var backColor = _isDarkModeEnabled ? _darkBackColor : _lightBackColor;
            var foreColor = _isDarkModeEnabled ? _darkForeColor : _lightForeColor;
            var borderColor = _isDarkModeEnabled ? _darkBorderColor : _lightBorderColor;

            // Fill background
            using (var backBrush = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(backBrush, e.Bounds);
            }

            // Draw border
            using (var borderPen = new Pen(borderColor, 1))
            {
                // A 1-pixel DrawRectangle draws its right and bottom edges at X+Width and
                // Y+Height, so the size is reduced by one to keep them inside; bounds of 200x50
                // give an outline on pixels 0..199 by 0..49.
                var borderRect = new Rectangle(
                    e.Bounds.X,
                    e.Bounds.Y,
                    e.Bounds.Width - 1,
                    e.Bounds.Height - 1);
                e.Graphics.DrawRectangle(borderPen, borderRect);
            }

            // Draw icon if present
            const int margin = 5;
            const int iconSpacing = 3;
            const int textTopSpacing = 2;
            const int titleSpacing = 3;

            // The text area is inset 5 px left and right and 2 px top and bottom, so bounds
            // (0,0,200,50) give (5,2,190,46).
            var textBounds = new Rectangle(
                e.Bounds.X + margin,
                e.Bounds.Y + textTopSpacing,
                e.Bounds.Width - (margin * 2),
                e.Bounds.Height - (textTopSpacing * 2));

            if (ToolTipIcon != ToolTipIcon.None)
            {
                var icon = GetToolTipIcon(ToolTipIcon);
                if (icon != null)
                {
                    // The system icon is drawn at half its own size; for example, a 32x32 icon
                    // goes into a 16x16 box at (5,2).
                    var iconWidth = icon.Width / 2;
                    var iconHeight = icon.Height / 2;
                    var iconX = e.Bounds.X + margin;
                    var iconY = e.Bounds.Y + textTopSpacing;
                    var iconRect = new Rectangle(iconX, iconY, iconWidth, iconHeight);

                    // Bicubic interpolation smooths the downscaling, and it is reset afterwards so
                    // later drawing on this Graphics uses the default.
                    e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    e.Graphics.DrawIcon(icon, iconRect);
                    e.Graphics.InterpolationMode = InterpolationMode.Default;

                    // The text moves right past the icon plus a 3 px gap: with a 16 px icon, X
                    // goes from 5 to 24 and the width from 190 to 171.
                    textBounds.X += iconWidth + iconSpacing;
                    textBounds.Width -= iconWidth + iconSpacing;
                }
            }

            // Draw title if present
            if (!string.IsNullOrEmpty(ToolTipTitle))
            {
                using (var titleFont = new Font(e.Font, FontStyle.Bold))
                using (var titleBrush = new SolidBrush(foreColor))
                {
                    // The title is measured wrapped to the text width and sits on the same top row
                    // as the icon, to its right.
                    var titleSize = e.Graphics.MeasureString(ToolTipTitle, titleFont, textBounds.Width);
                    var titleRect = new Rectangle(
                        textBounds.X,
                        textBounds.Y,
                        textBounds.Width,
                        (int)System.Math.Ceiling(titleSize.Height));

                    e.Graphics.DrawString(
                        ToolTipTitle,
                        titleFont,
                        titleBrush,
                        titleRect,
                        StringFormat.GenericDefault);

                    // The body text moves below the title plus a 3 px gap. A title measuring 15.2
                    // px rounds up to 16, so Y goes from 2 to 21 and the height from 46 to 27.
                    textBounds.Y += titleRect.Height + titleSpacing;
                    textBounds.Height -= titleRect.Height + titleSpacing;
                }
            }

            // Draw tooltip text
            using (var textBrush = new SolidBrush(foreColor))
            {
                // TextRenderer centres the body vertically in the remaining space and wraps at
                // word boundaries; with NoPrefix an ampersand is shown as itself, not as an
                // underline marker.
                TextRenderer.DrawText(
                    e.Graphics,
                    e.ToolTipText,
                    e.Font,
                    textBounds,
                    foreColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
            }
        }

        private void DrawBalloonToolTip(DrawToolTipEventArgs e)
        {
            var backColor = _isDarkModeEnabled ? _darkBackColor : _lightBackColor;
            var foreColor = _isDarkModeEnabled ? _darkForeColor : _lightForeColor;
            var borderColor = _isDarkModeEnabled ? _darkBorderColor : _lightBorderColor;

            const int margin = 5;
            const int iconSpacing = 3;
            const int textTopSpacing = 2;
            const int titleSpacing = 3;
            // Must match the stem height in CreateBalloonPath, because the content area below is
            // sized by subtracting it.
            const int stemHeight = 12;

            // The path is disposed at the end of this method.
            var balloonPath = CreateBalloonPath(e.Bounds);

            // Fill background
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var backBrush = new SolidBrush(backColor))
            {
                e.Graphics.FillPath(backBrush, balloonPath);
            }

            using (var borderPen = new Pen(borderColor, 1))
            {
                e.Graphics.DrawPath(borderPen, balloonPath);
            }

            e.Graphics.SmoothingMode = SmoothingMode.Default;

            // The content area leaves out the stem and a margin: bounds (0,0,200,80) give
            // contentHeight 80-12-5 = 63 and contentBounds (5,5,190,63).
            var contentHeight = e.Bounds.Height - stemHeight - margin;
            var contentBounds = new Rectangle(
                e.Bounds.X + margin,
                e.Bounds.Y + margin,
                e.Bounds.Width - (margin * 2),
                contentHeight);

            const int iconPaddingX = margin;
            const int iconPaddingY = textTopSpacing;
            const int iconGap = iconSpacing;
            const int titleGap = titleSpacing;

            var textBounds = contentBounds;

            if (ToolTipIcon != ToolTipIcon.None)
            {
                var icon = GetToolTipIcon(ToolTipIcon);
                if (icon != null)
                {
                    var iconWidth = icon.Width / 2;
                    var iconHeight = icon.Height / 2;
                    // The icon is offset from the content area by a further margin and top
                    // spacing, so with those bounds it starts at (10,7).
                    var iconX = contentBounds.X + iconPaddingX;
                    var iconY = contentBounds.Y + iconPaddingY;
                    var iconRect = new Rectangle(iconX, iconY, iconWidth, iconHeight);

                    e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    e.Graphics.DrawIcon(icon, iconRect);
                    e.Graphics.InterpolationMode = InterpolationMode.Default;

                    // The text area moves right by the drawn icon width plus the 3 px gap,
                    // measured from the content area's left edge.
                    textBounds.X += iconWidth + iconGap;
                    textBounds.Width -= iconWidth + iconGap;
                }
            }

            if (!string.IsNullOrEmpty(ToolTipTitle))
            {
                using (var titleFont = new Font(e.Font, FontStyle.Bold))
                using (var titleBrush = new SolidBrush(foreColor))
                {
                    var titleSize = e.Graphics.MeasureString(ToolTipTitle, titleFont, textBounds.Width);
                    var titleRect = new Rectangle(
                        textBounds.X,
                        textBounds.Y,
                        textBounds.Width,
                        (int)System.Math.Ceiling(titleSize.Height));

                    e.Graphics.DrawString(ToolTipTitle, titleFont, titleBrush, titleRect, StringFormat.GenericDefault);

                    textBounds.Y += titleRect.Height + titleGap;
                    textBounds.Height -= titleRect.Height + titleGap;
                }
            }

            using (var textBrush = new SolidBrush(foreColor))
            {
                TextRenderer.DrawText(
                    e.Graphics,
                    e.ToolTipText,
                    e.Font,
                    textBounds,
                    foreColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
            }

            balloonPath.Dispose();
        }

        private GraphicsPath CreateBalloonPath(Rectangle bounds)
        {
            // Builds one closed figure running clockwise from the top-left corner. Each AddArc is
            // joined to the previous point by a straight line, so only the corners and the stem
            // need explicit segments.
            var path = new GraphicsPath();
            const int radius = 10;
            const int stemWidth = 12;
            const int stemHeight = 12;

            // The body is the bounds without the bottom 12 px, which the stem occupies; the
            // corners are radius-10 arcs drawn in 20x20 boxes.
            var rectOuter = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height - stemHeight);
            path.AddArc(rectOuter.X, rectOuter.Y, radius * 2, radius * 2, 180, 90);
            path.AddArc(rectOuter.Right - radius * 2, rectOuter.Y, radius * 2, radius * 2, 270, 90);
            path.AddArc(rectOuter.Right - radius * 2, rectOuter.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);

            // The stem is centred on the body: for bounds (0,0,200,80) the body ends at y=68, the
            // stem base runs from x=94 to x=106, and the apex is at (100,80).
            var stemCenter = rectOuter.X + rectOuter.Width / 2;
            var stemHalf = stemWidth / 2;
            var stemLeft = stemCenter - stemHalf;
            var stemRight = stemCenter + stemHalf;
            var stemApex = bounds.Bottom;

            // The bottom edge is traced right to left, dipping down to the apex between the two
            // base points.
            path.AddLine(rectOuter.Right - radius, rectOuter.Bottom, stemRight, rectOuter.Bottom);
            path.AddLine(stemRight, rectOuter.Bottom, stemCenter, stemApex);
            path.AddLine(stemCenter, stemApex, stemLeft, rectOuter.Bottom);
            path.AddLine(stemLeft, rectOuter.Bottom, rectOuter.X + radius, rectOuter.Bottom);
            path.AddArc(rectOuter.X, rectOuter.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);

            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Maps the tooltip's icon kind to a shared SystemIcons instance, which the callers draw
        /// but do not dispose. None and any other value give null, so no icon space is reserved.
        /// </summary>
        private Icon GetToolTipIcon(ToolTipIcon iconType)
        {
            switch (iconType)
            {
                case ToolTipIcon.Info:
                    return SystemIcons.Information;
                case ToolTipIcon.Warning:
                    return SystemIcons.Warning;
                case ToolTipIcon.Error:
                    return SystemIcons.Error;
                default:
                    return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler added in the constructor, but only on explicit disposal.
                Draw -= DarkToolTip_Draw;
            }

            base.Dispose(disposing);
        }
    }
}
