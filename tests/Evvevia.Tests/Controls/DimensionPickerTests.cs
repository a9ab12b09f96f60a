/*
 * Tests the dimension picker through its public properties and its inner updCustom box. They cover
 * converting a pixel size at a given DPI into each unit, holding back SettingsChanged while
 * IsStartup is set, and recolouring in dark mode; each test builds and disposes its own picker.
 */
using System.Drawing;
using System.Windows.Forms;
using Evvevia.Imaging;
using Evvevia.Third_Party_controls.DarkUI.Config;
using Evvevia.View_controls;
using Xunit;

namespace Evvevia.Tests.Controls
{
	public class DimensionPickerTests
	{
		/// <summary>
		/// Finds the inner NumericUpDown by its control name, so tests read and write the value the
		/// user sees; a missing child gives null here and the following .Value throws.
		/// </summary>
		private static NumericUpDown Custom(ctlDimensionPicker picker) => (NumericUpDown)picker.Controls["updCustom"];

		[Fact]
		public void Units_ShowThePixelValueConvertedAtTheDpi_AndEditsConvertBackToPixels()
		{
			using (var picker = new ctlDimensionPicker { DPIForConversion = 300, CustomInPixels = 600 })
			{
				// 600 pixels at 300 DPI is 2 inches, so 5.08 cm, 50.8 mm and 600 pixels; switching
				// units never changes CustomInPixels.
				picker.MeasurementUnit = ResizeMeasurement.cm;
				Assert.Equal(5.08m, Custom(picker).Value);
				picker.MeasurementUnit = ResizeMeasurement.inches;
				Assert.Equal(2m, Custom(picker).Value);
				picker.MeasurementUnit = ResizeMeasurement.mm;
				Assert.Equal(50.8m, Custom(picker).Value);
				picker.MeasurementUnit = ResizeMeasurement.Pixels;
				Assert.Equal(600m, Custom(picker).Value);
				Assert.Equal(600, picker.CustomInPixels);

				picker.MeasurementUnit = ResizeMeasurement.cm;
				// 10 cm is 10 / 2.54 × 300 ≈ 1181.1 pixels, which the control stores as 1181.
				Custom(picker).Value = 10m;
				Assert.Equal(1181, picker.CustomInPixels);
			}
		}

		[Fact]
		public void SettingsChanged_IsRaisedOnlyOnceStartupIsOver()
		{
			using (var picker = new ctlDimensionPicker())
			{
				int changes = 0;
				picker.SettingsChanged += (s, e) => changes++;
				// Startup is still in progress, so this change raises nothing.
				picker.PercentValue = 50;
				Assert.Equal(0, changes);

				picker.IsStartup = false;
				picker.PercentValue = 75;
				// One event for the percent and one for the custom value, giving 2.
				Custom(picker).Value = 200m;
				Assert.Equal(2, changes);
			}
		}

		[Fact]
		public void DarkMode_RecoloursTheControlAndItsInputs()
		{
			using (var picker = new ctlDimensionPicker())
			{
				picker.IsDarkModeEnabled = true;
				Assert.Equal(Colors.DarkWindowBackground.ToArgb(), picker.BackColor.ToArgb());
				Assert.Equal(Colors.LightText.ToArgb(), Custom(picker).ForeColor.ToArgb());

				picker.IsDarkModeEnabled = false;
				Assert.Equal(SystemColors.ControlText.ToArgb(), Custom(picker).ForeColor.ToArgb());
			}
		}
	}
}
