/*
 * Builds the localized contents of a resize-options control and converts between its child
 * controls and a ResizeSettings object. LoadLangStrings refills the combo boxes with translated
 * item text, puts back each box's previous selection index, and sets labels plus the tooltip and
 * error texts kept in fields. CreateResizeSettingsFromControls reads the control's properties into
 * a new ResizeSettings. PopulateViewControlsFromSettings does the reverse, holding m_bIsStartup
 * true while it writes properties and calls UpdateView. The resize mode is not read from a
 * control: it lives in mResizeMode, which PopulateViewControlsFromSettings sets and
 * SelectedResizeMode returns.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Evvevia.Imaging;
using Evvevia.Common;
namespace Evvevia.View_controls
{
    public partial class ctlResizeModeControls : UserControl
    {
        /// <summary>
        /// Stores the language ID in nLangID, works out whether that culture writes right to left,
        /// then rebuilds every text-bearing child control. Combo boxes are cleared and refilled on
        /// every call, so calling it again with another ID swaps the language without losing the
        /// user's selections.
        /// </summary>
        public void LoadLangStrings(int LangID)
        {
            nLangID = LangID;
            bool isRightToLeft = false;
            // The CultureInfo constructor throws for a culture ID it does not recognize, so any
            // failure falls back to left-to-right layout instead of stopping the text load.
            try
            {
                isRightToLeft = (new CultureInfo(nLangID)).TextInfo.IsRightToLeft;
            }
            catch (Exception)
            {
                isRightToLeft = false;
            }

            // SelectedIndex is read before Items.Clear, because clearing the items resets the
            // selection to -1.
            int nSelected = cboMeasurement.SelectedIndex;
            cboMeasurement.Items.Clear();

            // BeginUpdate and EndUpdate hold back redrawing of the drop-down while the five
            // entries are added.
            cboMeasurement.BeginUpdate();
            // Items are added in a fixed order, so a stored SelectedIndex keeps pointing at the
            // same kind of entry after a language reload; Add returns the new item's index into
            // counter.
            int counter = cboMeasurement.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_PIXELS, "Pixels"));
            // The percentage entry is added as fixed English text, not through LoadLangString, so
            // it does not change with LangID.
            counter = cboMeasurement.Items.Add("% of Original Size");
            counter = cboMeasurement.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_CENTIMETERS_INCHES, "Centimeters\\Inches"));
            counter = cboMeasurement.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_MAX_IMAGE_SIZE_BYTES, "Max Image Size (bytes)"));
            counter = cboMeasurement.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_MAX_IMAGE_SIZE_KILOBYTES, "Max Image Size (kb)"));
            cboMeasurement.EndUpdate();

            // A previous index of -1, as on the first load, selects index 1, the percentage entry.
            // Any other index is restored, so a box that had index 3 (bytes) selected keeps it.
            cboMeasurement.SelectedIndex = (nSelected <= -1) ? 1 : nSelected;

            chkResizeToFit.Text = LoadLangString(LanguageIDs.TEXT_ID_RESIZE_TO_FIT, "Set Resize To Fit");
            lblResizeToFitBackColor.Text = LoadLangString(LanguageIDs.TEXT_ID_BACK_COLOR, LanguageSettings.ChooseDefaultText("background color:", "background colour:"));
            lblResizeToFitPosition.Text = LoadLangString(LanguageIDs.TEXT_ID_POSITION, "position");

            String defaultText = LoadLangString(LanguageIDs.TEXT_ID_CHOOSE_COLOUR_TEXT, LanguageSettings.ChooseDefaultText("Choose colour of resized image", "Choose colour of resized image"));
            String transparentText = LoadLangString(LanguageIDs.TEXT_ID_CHOOSE_COLOUR_NOTRANSPARENT, LanguageSettings.ChooseDefaultText("Choose colour of resized image (No transparent)", "Choose colour of resized image (No transparent)"));
            String alreadyTransparentText = LoadLangString(LanguageIDs.TEXT_ID_CHOOSE_COLOUR_IMAGEALREADYTRANSPARENT, LanguageSettings.ChooseDefaultText("Choose colour (Image is transparent)", "Choose colour (Image is transparent)"));
            String readOnlyText = LoadLangString(LanguageIDs.TEXT_ID_CHOOSE_COLOUR_NOTEDIT, LanguageSettings.ChooseDefaultText("Image cannot be edited", "Image cannot be edited"));
            // The argument order is default, already-transparent, no-transparent, read-only, which
            // is not the order the four strings are declared above.
            csBackgroundColour.SetLabels(defaultText, alreadyTransparentText, transparentText, readOnlyText);
            csBackgroundColour.UseTransparentColourText = LoadLangString(LanguageIDs.TEXT_ID_RESIZE_USE_TRANSPARENT, "Use Transparent");

            chkMaintainAspectRatio.Text = LoadLangString(LanguageIDs.TEXT_ID_MAINTAIN_ASPECT_RATIO, "Maintain aspect ratio");
            chkReverseWidthandHeight.Text = LoadLangString(LanguageIDs.TEXT_ID_RESIZE_SWAP_WIDTH_HEIGHT, "Adjust output for landscape/portrait");
            chkDoNotEnlargeIfSmaller.Text = LoadLangString(LanguageIDs.TEXT_ID_RESIZE_DONOT_ENLARGE_SMALLER, "Do not enlarge if smaller");

            radCustomResize.Text = LoadLangString(LanguageIDs.TEXT_ID_RESIZE_BASED_ON_SIZE, "Resize based on size:");
            radPresetResize.Text = LoadLangString(LanguageIDs.TEXT_ID_RESIZE_BASED_ON_PRESET, "Resize based on preset:");
            lblWidth.Text = LoadLangString(LanguageIDs.TEXT_ID_WIDTH, "width");
            lblHeight.Text = LoadLangString(LanguageIDs.TEXT_ID_HEIGHT, "height");

            // The preset selection is saved before the list is cleared, for the same reason as the
            // measurement box.
            int n = cboPresets.SelectedIndex;
            cboPresets.Items.Clear();

            // The screen-size preset is built from the primary monitor's current size each time
            // the strings load.
            int scrHeight = SystemInformation.PrimaryMonitorSize.Height;
            int scrWidth = SystemInformation.PrimaryMonitorSize.Width;
            
            cboPresets.BeginUpdate();
            // In right-to-left cultures the placeholders are swapped, so height comes first. On a
            // 1920 by 1080 monitor this gives "1080 x 1920 (Screen Size)" instead of "1920 x 1080
            // (Screen Size)".
            if (isRightToLeft) counter = cboPresets.Items.Add(String.Format("{1} x {0} ({2})", scrWidth, scrHeight, LoadLangString(LanguageIDs.TEXT_ID_PRESETS_SCREEN_SIZE, "Screen Size"))); //Convert the order
            else counter = cboPresets.Items.Add(String.Format("{0} x {1} ({2})", scrWidth, scrHeight, LoadLangString(LanguageIDs.TEXT_ID_PRESETS_SCREEN_SIZE, "Screen Size")));
            counter = cboPresets.Items.Add(String.Format("{0}", LoadLangString(LanguageIDs.TEXT_ID_PRESETS_SQUARE, "Square")));
            counter = cboPresets.Items.Add("1600 x 1200");
            counter = cboPresets.Items.Add("1280 x 1024");
            counter = cboPresets.Items.Add("1280 x 960");
            counter = cboPresets.Items.Add("1024 x 768");
            counter = cboPresets.Items.Add("1024 x 640");
            // "Landscape:" and "Portrait:" are ordinary items. They take up indexes like any
            // preset, so every entry after them sits one position further down the list.
            counter = cboPresets.Items.Add("Landscape:");
            counter = cboPresets.Items.Add("800 x 600");
            // Uses the same right-to-left swap as the screen-size entry, so 800 by 480 is listed
            // as "480 x 800" in those cultures.
            if (isRightToLeft) counter = cboPresets.Items.Add(String.Format("480 x 800 ({0})", LoadLangString(LanguageIDs.TEXT_ID_PRESETS_BLACKBERRY, "Blackberry"))); //Convert the order
            else counter = cboPresets.Items.Add(String.Format("800 x 480 ({0})", LoadLangString(LanguageIDs.TEXT_ID_PRESETS_BLACKBERRY, "Blackberry")));
            counter = cboPresets.Items.Add("0.2 MP Landscape");
            counter = cboPresets.Items.Add("512 x 384");
            counter = cboPresets.Items.Add("512 x 342");
            counter = cboPresets.Items.Add("480 x 300");
            counter = cboPresets.Items.Add("320 x 240 QVGA/TV");
            counter = cboPresets.Items.Add("320 x 200 (hand-held)");
            counter = cboPresets.Items.Add("288 x 240 (SD CIF/HVGA)");
            counter = cboPresets.Items.Add("240 x 400 (Nintendo DS/WQVGA)");
            counter = cboPresets.Items.Add("240 x 320 (palm)");
            counter = cboPresets.Items.Add("160 x 96 (Nokia 7110)");
            counter = cboPresets.Items.Add("176 x 144 (CIF)");
            counter = cboPresets.Items.Add("160 x 120 (SIF)");
            counter = cboPresets.Items.Add("128 x 96 (SQCIF/Sony Ericsson P910i)");
            counter = cboPresets.Items.Add("128 x 64 (SSQCIF/Sony Ericsson W910i)");
            counter = cboPresets.Items.Add("Portrait:");
            counter = cboPresets.Items.Add("4:3");
            counter = cboPresets.Items.Add("3:3");
            counter = cboPresets.Items.Add("7:3");
            counter = cboPresets.Items.Add("5:3 (Zaurus)");
            counter = cboPresets.Items.Add("5:4");
            counter = cboPresets.Items.Add("5:5");
            counter = cboPresets.Items.Add("7:5");
            counter = cboPresets.Items.Add("3:2 (Apple)");
            counter = cboPresets.Items.Add("8:5");
            counter = cboPresets.Items.Add("9:5");
            counter = cboPresets.Items.Add("16:9");
            counter = cboPresets.Items.Add("16:10");
            counter = cboPresets.Items.Add("16:15");
            counter = cboPresets.Items.Add("21:9 (film)");
            counter = cboPresets.Items.Add("240 x 320 (Motorola A1200)");
            counter = cboPresets.Items.Add("176 x 220 (Nokia 6310i)");
            counter = cboPresets.Items.Add("120 x 130 (Nokia 3410)");
            counter = cboPresets.Items.Add("120 x 130 (Nokia 8310)");
            counter = cboPresets.Items.Add("89 x 76 (Nokia 6210)");
            counter = cboPresets.Items.Add("101 x 80 (Motorola V300)");
            counter = cboPresets.Items.Add("120 x 68 (Sony Ericsson T68)");
            counter = cboPresets.Items.Add("0.3 MP (VGA)");
            counter = cboPresets.Items.Add("0.5 MP (Yahoo!)");
            counter = cboPresets.Items.Add("0.5 MP");
            counter = cboPresets.Items.Add("0.8 MP");
            counter = cboPresets.Items.Add("1 MP");
            counter = cboPresets.Items.Add("1 MP Yahoo!");
            counter = cboPresets.Items.Add("1.2 MP");
            counter = cboPresets.Items.Add("1.4 MP");
            counter = cboPresets.Items.Add("1.3 MP");
            counter = cboPresets.Items.Add("1.8 MP");
            counter = cboPresets.Items.Add("2 MP");
            counter = cboPresets.Items.Add("3 MP");
            counter = cboPresets.Items.Add("3.1 MP");
            counter = cboPresets.Items.Add("4 MP");
            counter = cboPresets.Items.Add("5 MP");
            counter = cboPresets.Items.Add("6 MP");
            counter = cboPresets.Items.Add("7 MP");
            counter = cboPresets.Items.Add("8 MP (UHighQualityHD)");
            counter = cboPresets.Items.Add("10 MP");
            counter = cboPresets.Items.Add("12 MP");
            counter = cboPresets.Items.Add("HD 720p");
            counter = cboPresets.Items.Add("HD 1080i/p");
            cboPresets.EndUpdate();

            // With no previous selection (-1), the first entry, the monitor's screen size, is
            // selected.
            cboPresets.SelectedIndex = (n >= 0) ? n : 0;

            // The collapse and expand tooltip texts are stored in fields, not applied to a control
            // here.
            g_sCollapseTooltipText = LoadLangString(LanguageIDs.TEXT_ID_BUTTON_COLLAPSE, "Collapse");
            g_sExpandTooltipText = LoadLangString(LanguageIDs.TEXT_ID_BUTTON_EXPAND, "Expand");

            lblSideAspectRatioAlways.Text = LoadLangString(LanguageIDs.TEXT_ID_RESIZE_USE_DEFAULT, "Use default");

            radSideResize.Text = LoadLangString(LanguageIDs.TEXT_ID_OUTPUT_BASED_ON_SIDE, "Based on side:");
            nSelected = cboSideChoice.SelectedIndex;
            cboSideChoice.Items.Clear();
            cboSideChoice.BeginUpdate();
            counter = cboSideChoice.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_LARGEST_SIDE, "Largest Side"));
            counter = cboSideChoice.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_SMALLEST_SIDE, "Smallest Side"));
            counter = cboSideChoice.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_WIDTH, "width"));
            counter = cboSideChoice.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_HEIGHT, "height"));
            cboSideChoice.EndUpdate();

            // Both -1 and 0 map to index 0, "Largest Side". Only indexes 1 to 3 are restored as
            // they were, so the result matches a plain non-negative check.
            cboSideChoice.SelectedIndex = (nSelected >= 1) ? nSelected : 0;

            // The side-measurement box gets the same five units, in the same order, as
            // cboMeasurement. When nothing was selected it defaults to index 0 (pixels), not to
            // percentage.
            nSelected = cboSideMeasurementUnit.SelectedIndex;
            cboSideMeasurementUnit.Items.Clear();

            cboSideMeasurementUnit.BeginUpdate();
            counter = cboSideMeasurementUnit.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_PIXELS, "Pixels"));
            counter = cboSideMeasurementUnit.Items.Add("% of Original Size");
            counter = cboSideMeasurementUnit.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_CENTIMETERS_INCHES, "Centimeters\\Inches"));
            counter = cboSideMeasurementUnit.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_MAX_IMAGE_SIZE_BYTES, "Max Image Size (bytes)"));
            counter = cboSideMeasurementUnit.Items.Add(LoadLangString(LanguageIDs.TEXT_ID_MAX_IMAGE_SIZE_KILOBYTES, "Max Image Size (kb)"));
            cboSideMeasurementUnit.EndUpdate();

            cboSideMeasurementUnit.SelectedIndex = (nSelected >= 0) ? nSelected : 0;

            //Crop positioning
            ctlFitPosition.LoadLangStrings();
            // The fit-position and crop-position child controls reload their own text. They are
            // not passed the language ID.
            ctlCropPosition.LoadLangStrings();

            chkSetCustomCropPosition.Text = LoadLangString(LanguageIDs.TEXT_ID_CROP_CUSTOM,"Crop from custom spot");
            lblXPos.Text = LoadLangString(LanguageIDs.TEXT_ID_CROP_CUSTOM_XPOS,"horizontally");
            lblYPos.Text = LoadLangString(LanguageIDs.TEXT_ID_CROP_CUSTOM_YPOS,"vertically");

            //Error messages
            g_sDimensionsOutOfRange = LoadLangString(LanguageIDs.TEXT_ID_DIMENSIONS_OUTOFRANGE, "Dimensions out of range: are {width} x {height}");
        }

        //Returns a ResizeSettings object by reading the current values of different controls present (selected by) here.
        private ResizeSettings CreateResizeSettingsFromControls()
        {
            // Casting between the view's enums and the Evvevia.Imaging enums converts by
            // underlying numeric value, so the two sets of enums must keep matching values for the
            // settings to mean what the view shows. ResizeMode comes from mResizeMode, not from a
            // control.
            return new ResizeSettings()
            {
                //Common
                ResizeMode = (Evvevia.Imaging.ResizeMode)SelectedResizeMode(),

                Width = (int)CustomWidth,
                Height = (int)CustomHeight,
                PercentWidth = (int)PercentWidth,
                PercentHeight = (int)PercentHeight,

                SideType = (Evvevia.Imaging.ResizeBySideType)this.ResizeBySideType,
                CustomSide = (int)CustomSide,
                PercentSide = (int)PercentSide,
                SideMeasurementType = (Evvevia.Imaging.ResizeMeasurement)SideMeasurementType,

                MeasurementType = (Evvevia.Imaging.ResizeMeasurement)MeasurementType,

                FitAtPosition = (AnchorPosition)ResizeToFitTargetPosition,
                PaddingBackColor = (Color)ResizeToFitBackColour,

                ResizeOption = (Evvevia.Imaging.ResizeOptionType)ResizeOption,

                PresetType = (Evvevia.Imaging.PresetOptionType)PresetResizeOption,

                DoNotEnlargeIfSmaller = (Boolean)DoNotEnlargeIfSmaller,

                ReverseWidthAndHeightForOrientation = (Boolean)ReverseWidthAndHeightByOrientation,

                //Used for crop and ResizeToFit
                CropXYPosition = CropPosition,
                UseCustomCropXYCoordinates = UseCustomCropXYCoordinates,
                CustomCropXYCoordinates = CustomCropXYCoordinates	//valid only if UseCustomCropXYCoordinates is true
            };
        }

        //Populates the different controls present on this view using a ResizeSettings object.
        private void PopulateViewControlsFromSettings(ResizeSettings settings)
        {
            // m_bIsStartup stays true from here until the last line, covering every property
            // write, UpdateView and the checkbox change. Because no finally block resets it, an
            // exception partway through leaves it true.
            m_bIsStartup = true;
            //Set these so that actual object is untouched
            if (settings == null) settings = new ResizeSettings();

            // When settings was null, every value below comes from a default-constructed
            // ResizeSettings. Each Imaging enum is cast back to the view's enum by numeric value,
            // mirroring CreateResizeSettingsFromControls.
            ResizeOption = (ResizeOptionType)settings.ResizeOption;
            CustomWidth = settings.Width;
            CustomHeight = settings.Height;
            PercentWidth = settings.PercentWidth;
            PercentHeight = settings.PercentHeight;

            PresetResizeOption = (PresetOptionType)settings.PresetType;
            ResizeToFitBackColour = settings.PaddingBackColor;
            ResizeToFitTargetPosition = (ResizeToFitPosition)settings.FitAtPosition;
            ReverseWidthAndHeightByOrientation = settings.ReverseWidthAndHeightForOrientation;
            DoNotEnlargeIfSmaller = settings.DoNotEnlargeIfSmaller;
            CropPosition = settings.CropXYPosition;
            UseCustomCropXYCoordinates = settings.UseCustomCropXYCoordinates;
            CustomCropXYCoordinates = settings.CustomCropXYCoordinates;
            MeasurementType = (ResizeMeasurement)settings.MeasurementType;
            ResizeBySideType = (ResizeBySideType)settings.SideType;
            SideMeasurementType = (ResizeMeasurement)settings.SideMeasurementType;
            CustomSide = settings.CustomSide;
            PercentSide = settings.PercentSide;

            // The mode goes straight into the field that SelectedResizeMode returns. No control is
            // set from it except the aspect-ratio checkbox below.
            mResizeMode = settings.ResizeMode;

            // UpdateView runs only after every property has been written, so it sees the complete
            // incoming settings rather than a mix of old and new values.
            UpdateView();
            // Stretch clears "Maintain aspect ratio" and every other mode checks it. Any
            // CheckedChanged this raises happens while m_bIsStartup is still true.
            chkMaintainAspectRatio.Checked = mResizeMode != Evvevia.Imaging.ResizeMode.Stretch;
            m_bIsStartup = false;
        }

        /*
         * Returns the selected ResizeMode
         */
        private Evvevia.Imaging.ResizeMode SelectedResizeMode()
        {
            // Returns the stored field as it stands, with nothing recalculated from the current
            // state of the controls.
            return mResizeMode;   
        }
    }
}
