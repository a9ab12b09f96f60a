/*
 * Exercises the resize panel on the main window through real controls and a real processing run.
 * Each test gets a main window over one 400x200 JPEG in a folder from NewFolder and reaches the
 * panel through the window's ctlResize field. Dispose disposes the window and deletes the folder
 * with its contents. The round-trip theory writes settings into the panel and reads them back. The
 * layout test clicks radio buttons on a shown window. The Start tests build the progress form from
 * the window's state and check the file written, or that nothing is written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Evvevia.Imaging;
using Evvevia.View_controls;
using Xunit;
using static Evvevia.Tests.App.AppTestSupport;

namespace Evvevia.Tests.App
{
	/// <summary>
	/// The resize panel hosted on the main window: its settings round trip, its radio buttons and
	/// check boxes, and what each way and mode it offers makes of a photo when Start runs.
	/// </summary>
	[Collection("WinForms")]
	public class ResizePanelTests : IDisposable
	{
		private readonly string folder = NewFolder();
		private readonly frmMain main;
		private readonly ctlResizeModeControls panel;

		public ResizePanelTests()
		{
			// The photo is 400x200, a 2:1 ratio, which is why most expected heights in Ways are
			// half the widths.
			main = new frmMain(new[] { WritePhoto(folder, "photo.jpg", 400, 200, ImageFormat.Jpeg) });
			panel = main.ctlResize;
		}

		public void Dispose()
		{
			main.Dispose();
			// The recursive delete also removes the "out" folder that the Start tests write into.
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Four cases: exact fit in pixels with an anchor, padding colour and both flags; a preset
		/// crop with custom coordinates and transparent padding; side size by kilobytes with
		/// percent values beside it; and stretch.
		/// </summary>
		public static IEnumerable<object[]> Settings()
		{
			yield return new object[] { new ResizeSettings
			{
				MeasurementType = ResizeMeasurement.Pixels, Width = 300, Height = 200, ResizeMode = ResizeMode.FitExact,
				FitAtPosition = AnchorPosition.BottomRight, PaddingBackColor = Color.Teal, DoNotEnlargeIfSmaller = true,
				ReverseWidthAndHeightForOrientation = true
			} };
			yield return new object[] { new ResizeSettings
			{
				PresetType = PresetOptionType.P800x600, ResizeMode = ResizeMode.CropFull, CropXYPosition = AnchorPosition.TopLeft,
				UseCustomCropXYCoordinates = true, CustomCropXYCoordinates = new Point(12, 34), PaddingBackColor = Color.Transparent
			} };
			yield return new object[] { new ResizeSettings
			{
				ResizeMode = ResizeMode.SideSize, SideType = ResizeBySideType.Height, SideMeasurementType = ResizeMeasurement.MaxImageSizeKilobytes,
				CustomSide = 50, PercentSide = 40, MeasurementType = ResizeMeasurement.Percentage, PercentWidth = 30, PercentHeight = 60
			} };
			yield return new object[] { new ResizeSettings { ResizeMode = ResizeMode.Stretch, Width = 300, Height = 100 } };
		}

		[Theory]
		[MemberData(nameof(Settings))]
		public void ResizeSettings_RoundTripsThroughThePanel(ResizeSettings settings)
		{
			panel.ResizeSettings = settings;
			ResizeSettings back = panel.ResizeSettings;

			// Every public field is compared by reflection, so a field added to ResizeSettings is
			// checked here without changing the test.
			foreach (var field in typeof(ResizeSettings).GetFields())
			{
				if (field.Name.StartsWith("Crop") && field.Name != "CropXYPosition") continue; // crop sizes and presets have no controls
				Assert.True(Equals(field.GetValue(settings), field.GetValue(back)), field.Name);
			}
			// ToArgb compares the colour value alone, so Color.Teal coming back as an unnamed
			// colour of the same value still passes.
			Assert.Equal(settings.PaddingBackColor.ToArgb(), back.PaddingBackColor.ToArgb());
			Assert.Equal(settings.CustomCropXYCoordinates, back.CustomCropXYCoordinates);
			// The aspect ratio box is ticked for every mode except Stretch, so only the last case
			// expects it unticked.
			Assert.Equal(settings.ResizeMode != ResizeMode.Stretch, Field<CheckBox>(panel, "chkMaintainAspectRatio").Checked);
		}

		[Fact]
		public void RadioButtonsAndResizeToFit_ShowTheirPanelsAndSetTheMode()
		{
			RadioButton custom = Field<RadioButton>(panel, "radCustomResize");
			RadioButton preset = Field<RadioButton>(panel, "radPresetResize");
			RadioButton side = Field<RadioButton>(panel, "radSideResize");
			CheckBox fit = Field<CheckBox>(panel, "chkResizeToFit");
			Func<string, Control> control = name => Field<Control>(panel, name);
			// The window is shown because a child's Visible reads false while its form is hidden.
			main.Show();
			try
			{
				preset.PerformClick();
				// DoEvents lets queued layout and change events run before positions and modes are
				// read.
				Application.DoEvents();
				Assert.True(control("pnlPresetResize").Visible);
				Assert.False(control("pnlCustomResize").Visible);
				// The chosen radio button's panel sits directly under it, and the next radio
				// button moves down to sit directly under that panel.
				Assert.Equal(preset.Bottom, control("pnlPresetResize").Top);
				Assert.Equal(control("pnlPresetResize").Bottom, side.Top);
				Assert.Equal(ResizeMode.Factor, panel.SelectedMode);

				fit.Checked = true;
				Application.DoEvents();
				Assert.Equal(ResizeMode.FitExact, panel.SelectedMode);
				Assert.True(control("pnlResizeToFit").Visible);
				Assert.True(control("pnlResizeToFit").Top > fit.Top);

				side.PerformClick();
				Application.DoEvents();
				Assert.Equal(ResizeMode.SideSize, panel.SelectedMode);
				Assert.True(control("pnlSideResize").Visible);
				Assert.Equal(side.Bottom, control("pnlSideResize").Top);
				Assert.False(control("pnlPresetResize").Visible);
				Assert.False(control("pnlResizeToFit").Visible);
				Assert.False(control("chkReverseWidthandHeight").Visible);
				Assert.True(control("pnlResizeCheckboxes").Top >= control("pnlMainResizeControls").Bottom);

				custom.PerformClick();
				Application.DoEvents();
				Assert.Equal(ResizeMode.FitExact, panel.SelectedMode);
				Assert.True(control("pnlCustomResize").Visible);
				Assert.Equal(custom.Bottom, control("pnlCustomResize").Top);
				Assert.True(control("chkReverseWidthandHeight").Visible);

				// The host's mode combo drives the panel: index 2 gives CropFull, shows the crop
				// position panel and hides the resize-to-fit box.
				main.cboMode.SelectedIndex = 2;
				Application.DoEvents();
				Assert.Equal(ResizeMode.CropFull, panel.SelectedMode);
				Assert.True(control("pnlCropPosition").Visible);
				Assert.False(fit.Visible);

				// Leaving the side radio button goes back to the mode the host chose.
				side.PerformClick();
				custom.PerformClick();
				Application.DoEvents();
				Assert.Equal(ResizeMode.CropFull, panel.SelectedMode);
			}
			finally
			{
				main.Hide();
			}
		}

		/// <summary>
		/// Each row gives a name, how to set the panel, the cboMode index and the expected output
		/// size from the 400x200 photo. For example, 100x100 pixels with aspect kept gives 100x50,
		/// 25 percent gives 100x50, the 160x120 preset gives 160x80, and a smallest side of 50
		/// scales 200 down to 50, giving 100x50. The centimetres row's zeros are replaced in the
		/// test.
		/// </summary>
		public static IEnumerable<object[]> Ways()
		{
			Action<ctlResizeModeControls> pixels = p => { p.MeasurementType = ResizeMeasurement.Pixels; p.CustomWidth = 100; p.CustomHeight = 100; };
			yield return new object[] { "pixels", pixels, 0, 100, 50 };
			// With the aspect ratio box unticked, the photo is stretched to exactly 100x100.
			yield return new object[] { "aspect ratio unticked", (Action<ctlResizeModeControls>)(p => { pixels(p); Field<CheckBox>(p, "chkMaintainAspectRatio").Checked = false; }), 0, 100, 100 };
			yield return new object[] { "percent", (Action<ctlResizeModeControls>)(p => { p.MeasurementType = ResizeMeasurement.Percentage; p.PercentWidth = 25; p.PercentHeight = 25; }), 0, 100, 50 };
			yield return new object[] { "centimetres or inches", (Action<ctlResizeModeControls>)(p => { p.MeasurementType = ResizeMeasurement.cm; p.CustomWidth = 2; p.CustomHeight = 2; }), 0, 0, 0 };
			yield return new object[] { "preset", (Action<ctlResizeModeControls>)(p => p.PresetResizeOption = PresetOptionType.P160x120), 0, 160, 80 };
			yield return new object[] { "side", (Action<ctlResizeModeControls>)(p => { p.SelectedMode = ResizeMode.SideSize; p.ResizeBySideType = ResizeBySideType.SmallestSide; p.SideMeasurementType = ResizeMeasurement.Pixels; p.CustomSide = 50; }), 0, 100, 50 };
			yield return new object[] { "resize to fit", (Action<ctlResizeModeControls>)(p => { pixels(p); p.SelectedMode = ResizeMode.FitExact; }), 0, 100, 100 };
			yield return new object[] { "crop to size", pixels, 1, 100, 100 };
			yield return new object[] { "crop to fill", pixels, 2, 100, 100 };
		}

		[Theory]
		[MemberData(nameof(Ways))]
		public void Start_WritesTheSizeOfTheWayAndModeChosen(string name, Action<ctlResizeModeControls> choose, int mode, int width, int height)
		{
			string output = Path.Combine(folder, "out");
			main.txtDestination.Text = output;
			main.cboMode.SelectedIndex = mode;
			choose(panel);
			if (name.StartsWith("centimetres"))
			{
				// The panel offers centimetres or inches by the user's region: 2 of either at the
				// photo's resolution, or 96 dpi where the file gives none.
				float dpi = main.lstPhotos.Items[0].Resolution.Width > 0 ? main.lstPhotos.Items[0].Resolution.Width : 96;
				// At 96 dpi, 2 cm is 2 / 2.54 * 96 = 75.6, so 76 wide, and 37.8 rounds to 38 high.
				// For 2 inches it is 192 by 96.
				double pixels = panel.MeasurementType == ResizeMeasurement.cm ? 2 / 2.54 * dpi : 2 * dpi;
				width = (int)Math.Round(pixels);
				height = (int)Math.Round(pixels / 2);
			}

			// The process settings are built from the window only here, so the destination, mode
			// and panel choices must be set first.
			using (frmRestore frm = main.CreateProgressForm(main.CreateProcessSettings()))
			{
				RunToCompletion(frm);
			}

			// Image.FromFile keeps the file open until disposed; the using releases it before
			// Dispose deletes the folder.
			using (Image written = Image.FromFile(Path.Combine(output, "photo.jpg")))
			{
				Assert.True(new Size(width, height) == written.Size, name + ": " + written.Size);
			}
		}

		[Fact]
		public void Start_WithAWidthOfZero_ShowsTheRangeMessageAndProcessesNothing()
		{
			string output = Path.Combine(folder, "out");
			main.txtDestination.Text = output;
			panel.MeasurementType = ResizeMeasurement.Pixels;
			// A width of 0 is outside the allowed range, which should stop Start before any file
			// is written.
			panel.CustomWidth = 0;
			panel.CustomHeight = 100;
			string message = null;
			main.Show();
			try
			{
				// Reads and closes the message box (Mono's MessageBoxForm).
				using (Every50ms(() =>
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
					if (box == null) return;
					message = Field<string>(box, "msgbox_text");
					box.Close();
				}))
				{
					// The click shows a modal message box and does not return until the timer
					// callback above closes it.
					main.btnStart.PerformClick();
				}
			}
			finally
			{
				main.Hide();
			}

			Assert.Equal("Dimensions out of range: are 0 x 100", message);
			// The output folder was never created, so no photo was processed.
			Assert.False(Directory.Exists(output));
		}
	}
}
