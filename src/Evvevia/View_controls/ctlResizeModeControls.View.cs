/*
 * Lays out the resize-mode part of the control. UpdateView shows, hides and positions panels for
 * the current mResizeMode, then calls ChangeFitExactControls, which makes the final choice of
 * whether the resize-to-fit and crop-position panels appear and sets the control's height from
 * bIsExpanded. The Enable*Resize methods stack the custom, preset and side radio buttons and their
 * panels vertically, each placing its element from the Top and Height of the element above, so
 * they rely on that element already being positioned. GetNewSizeInPixels scales a size by a ratio,
 * capped at Int32.MaxValue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evvevia.Imaging;
using Evvevia.View_controls;

namespace Evvevia.View_controls
{
    public partial class ctlResizeModeControls : UserControl
    {
		/// <summary>
		/// Call after mResizeMode or bIsExpanded changes; the height and the two panel visibilities
		/// set in each case are provisional, since ChangeFitExactControls runs last and sets them
		/// again.
		/// </summary>
		private void UpdateView()
		{
			switch (mResizeMode)
			{
				case ResizeMode.Factor:
				case ResizeMode.FitExact:
					pnlMainResizeControls.Location = new Point(3, 114);
                    // The checkbox panel is placed relative to the main panel's Bottom, so the
                    // main panel must be moved first; with a main panel 60 px high, Bottom is 174
                    // and the checkboxes land at y 278.
                    pnlResizeCheckboxes.Location = new Point(4, pnlMainResizeControls.Bottom + 104);
					pnlMainResizeControls.Visible = true;
					pnlResizeCheckboxes.Visible = true;
					pnlResizeToFit.Visible = true;
					pnlSideResize.Visible = false;
					pnlCropPosition.Visible = false;
					chkMaintainAspectRatio.Enabled = true;
					chkMaintainAspectRatio.Checked = true;
					chkReverseWidthandHeight.Visible = true;

					// A collapsed control keeps its current height here; ChangeFitExactControls
					// applies CollapseHeight later.
					if (bIsExpanded)
					{
						this.Height = ExpandHeight;
					}

					break;
				case ResizeMode.SideSize:
					pnlSideResize.Location = new Point(3, 112);
					// Here the checkbox panel follows the side panel instead, 90 px below its
					// Bottom.
					pnlResizeCheckboxes.Location = new Point(4, pnlSideResize.Bottom + 90);
					pnlCropPosition.Visible = false;
					pnlMainResizeControls.Visible = false;
					pnlResizeCheckboxes.Visible = true;
					pnlResizeToFit.Visible = true;
					pnlSideResize.Visible = true;
                    chkReverseWidthandHeight.Visible = false;
                    
					chkMaintainAspectRatio.Enabled = true;
					chkMaintainAspectRatio.Checked = true;

					if (bIsExpanded)
					{
						this.Height = ExpandHeightSide;
					}

					break;
				case ResizeMode.CropSize:
					pnlMainResizeControls.Location = new Point(3, 114);
					pnlResizeCheckboxes.Location = new Point(4, pnlMainResizeControls.Bottom + 104);
					// Crop size also moves the resize-to-fit panel to 6 px below the checkbox
					// panel.
					pnlResizeToFit.Location = new Point(4, pnlResizeCheckboxes.Bottom + 6);
					pnlMainResizeControls.Visible = true;
					pnlResizeCheckboxes.Visible = true;
					pnlResizeToFit.Visible = true;
					pnlSideResize.Visible = false;
					pnlCropPosition.Visible = true;
					// Unlike the Factor, FitExact and SideSize cases, crop size enables the
					// aspect-ratio checkbox but leaves its checked state as it was.
					chkMaintainAspectRatio.Enabled = true;
                    chkReverseWidthandHeight.Visible = true;

					lblResizeToFitBackColor.Visible = true;
					csBackgroundColour.Visible = true;

					if (bIsExpanded)
					{
						this.Height = ExpandHeightFull;
					}

					break;
				case ResizeMode.CropFull:
					pnlMainResizeControls.Location = new Point(3, 114);
					pnlResizeCheckboxes.Location = new Point(4, pnlMainResizeControls.Bottom + 104);
					// The crop-position panel goes 6 px below the main panel.
					pnlCropPosition.Location = new Point(4, pnlMainResizeControls.Bottom + 6);
					pnlMainResizeControls.Visible = true;
					pnlResizeCheckboxes.Visible = true;
					pnlResizeToFit.Visible = true;
					pnlCropPosition.Visible = true;
					pnlSideResize.Visible = false;
					
					chkMaintainAspectRatio.Enabled = true;
                    chkReverseWidthandHeight.Visible = true;

					lblResizeToFitBackColor.Visible = true;
					csBackgroundColour.Visible = true;

					if (bIsExpanded)
					{
						this.Height = ExpandHeightCrop;
					}

					break;
				default:
					pnlMainResizeControls.Location = new Point(3, 114);
					pnlResizeCheckboxes.Location = new Point(4, pnlMainResizeControls.Bottom + 104);
					pnlMainResizeControls.Visible = true;
					pnlResizeCheckboxes.Visible = true;
					pnlResizeToFit.Visible = true;
					pnlSideResize.Visible = false;
					pnlCropPosition.Visible = false;
					chkMaintainAspectRatio.Enabled = true;
					chkMaintainAspectRatio.Checked = true;
					chkReverseWidthandHeight.Visible = true;

					if (bIsExpanded)
					{
						this.Height = ExpandHeight;
					}

					break;
			}

			// Must come after the switch, because it reads mResizeMode and overrides the panel
			// visibility and height set above.
			ChangeFitExactControls();
        }

		private void EnableCustomResize(bool bEnable)
		{
			pnlCustomResize.Visible = bEnable;
            Font f = radCustomResize.Font;
			FontStyle fs = FontStyle.Regular;
            if (bEnable)
            {
                fs = FontStyle.Bold;
            }
			// A new Font is built from the current family and size so only the style changes: bold
			// when this option is active, regular otherwise.
			Font fNew = new Font(f.FontFamily, f.Size, fs, GraphicsUnit.Point);
			radCustomResize.Font = fNew;
			pnlCustomResize.Top = radCustomResize.Top + radCustomResize.Height;
		}

		private void EnablePresetResize(bool bEnable)
		{
			pnlPresetResize.Visible = bEnable;
			// When preset is disabled, its radio sits below the custom panel if custom is checked,
			// else directly below the custom radio; this reads pnlCustomResize.Top, which
			// EnableCustomResize sets.
			int nValue = radCustomResize.Checked
				? pnlCustomResize.Top + pnlCustomResize.Height
				: radCustomResize.Top + radCustomResize.Height + 0;

			radPresetResize.Top = bEnable
				? radCustomResize.Top + radCustomResize.Height + 0
				: nValue;

            Font f = radPresetResize.Font;
            FontStyle fs = FontStyle.Regular;
            if (bEnable)
            {
                fs = FontStyle.Bold;
            }
            Font fNew = new Font(f.FontFamily, f.Size, fs, GraphicsUnit.Point);
            radPresetResize.Font = fNew;

			pnlPresetResize.Top = radPresetResize.Top + radPresetResize.Height;
		}

		private void EnableSideResize(bool bEnable)
		{
			pnlSideResize.Visible = bEnable;
			// Same stacking rule one level down: below the preset panel when preset is checked,
			// otherwise below the preset radio.
			int nValue = radPresetResize.Checked
				? pnlPresetResize.Top + pnlPresetResize.Height
				: radPresetResize.Top + radPresetResize.Height + 0;

			radSideResize.Top = nValue;
			radSideResize.Left = radPresetResize.Left;

			Font f = radPresetResize.Font;
			FontStyle fs = FontStyle.Regular;
			if (bEnable)
			{
				fs = FontStyle.Bold;
			}
			Font fNew = new Font(f.FontFamily, f.Size, fs, GraphicsUnit.Point);
			radSideResize.Font = fNew;

			pnlSideResize.Top = radSideResize.Top + radSideResize.Height;
			pnlSideResize.Left = radSideResize.Left;
			// Side resize hides the swap-width-and-height checkbox and forces aspect ratio on;
			// disabling it disables the aspect checkbox without clearing it.
			chkReverseWidthandHeight.Visible = !bEnable;
			chkMaintainAspectRatio.Enabled = bEnable;
			if (bEnable)
			{
				chkMaintainAspectRatio.Checked = true;
			}
		}

        /// <summary>
        /// Thin wrapper so strings can be fetched with a fallback default through LanguageSettings.
        /// </summary>
        private string LoadLangString(LanguageIDs StringID, string DefaultStr)
        {
            return LanguageSettings.LoadLangString(StringID, DefaultStr);
        }

        private void ChangeFitExactControls()
        {
            // rotating images can't use the resize to fit option
            bool bIsShown = false;
            switch (ResizeOption)
            {
                case ResizeOptionType.Rotate90:
                case ResizeOptionType.Rotate90Left:
					// do not show for rotated images
                    bIsShown = false;
                    break;
                case ResizeOptionType.Resize:
					// With a plain resize, the option applies to CropFull always, and to Factor
					// and FitExact (Factor with resize to fit) only when the chosen preset is not
					// in lstPresetsNotForFit.
					bIsShown = mResizeMode == ResizeMode.CropFull 
						|| ((mResizeMode == ResizeMode.Factor || mResizeMode == ResizeMode.FitExact) && !lstPresetsNotForFit.Contains(PresetResizeOption));
                    break;
                default:
                    bIsShown = true;
                    break;
            }

			// Resize-to-fit shows only in FitExact and crop position only in CropFull, and only
			// when bIsShown allows it.
			pnlResizeToFit.Visible = bIsShown && mResizeMode == ResizeMode.FitExact;
			pnlCropPosition.Visible = bIsShown && mResizeMode == ResizeMode.CropFull;

			if (bIsShown)
			{
				// set the height for a crop size (since it has its own panel) or fit exact
			    if (mResizeMode == ResizeMode.CropFull || mResizeMode == ResizeMode.CropSize)
			    {
					// Only crop modes with the option shown return here; for example CropFull
					// expanded takes ExpandHeightFull, CropSize expanded takes ExpandHeightCrop,
					// and either collapsed takes CollapseHeight.
					int nValue = mResizeMode == ResizeMode.CropFull ? ExpandHeightFull : ExpandHeightCrop;
			        this.Height = bIsExpanded
			                         ? nValue
			                         : CollapseHeight;
			        return;
			    }
			}
		    // Reached by every other case, including a crop mode with rotation: CropFull with
		    // Rotate90 expanded ends at ExpandHeight.
		    int nHeight = mResizeMode == ResizeMode.SideSize ? ExpandHeightSide : ExpandHeight;
		    this.Height = bIsExpanded
		                     ? nHeight
		                     : CollapseHeight;
		}

		private double GetNewSizeInPixels(int nSize, bool bUseDivide, double dRatio)
		{
			// With nSize 800 and dRatio 2.5, dividing gives 320 and multiplying gives 2000.
			double dNewSize = bUseDivide ? nSize / dRatio : nSize * dRatio;
			// Caps the result so a caller can convert it to int; a zero ratio with division and a
			// positive size gives infinity, which is capped too, while negative results are not
			// clamped.
			if (dNewSize > Int32.MaxValue)
			{
				dNewSize = Int32.MaxValue;
			}

			return dNewSize;
		}
    }
}
