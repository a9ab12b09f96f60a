/*
 * A WinForms user control for entering one image dimension, either as a percentage or as a custom
 * size in pixels, centimetres, inches or millimetres. Two NumericUpDown spinners share the space,
 * and MeasurementUnit decides which one is visible. The custom size is always stored in pixels in
 * CustomInPixels. Switching unit converts that value for display using DPIForConversion, and
 * editing the spinner converts it back to pixels. Either spinner raises SettingsChanged once
 * IsStartup is false, so callers should set CustomInPixels and DPIForConversion before
 * MeasurementUnit, and clear IsStartup last.
 */
using Evvevia.Imaging;
using Evvevia.Imaging.Helpers;
using Evvevia.Lib;
using Evvevia.Third_Party_controls.DarkUI.Config;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evvevia.View_controls
{
    public class ctlDimensionPicker : UserControl
    {
    

        /// <summary>
        /// Backing delegate for the SettingsChanged event, which updates it atomically.
        /// </summary>
        private EventHandler SettingsChangedEventHandler;
        decimal _customvalue = 0;
        int _percentvalue = 100;
        bool _isDarkModeEnabled = false;
        /// <summary>
        /// Starts at 100, and DPIForConversion restores 100 whenever it holds zero or less.
        /// </summary>
        int DPIToUSeForConvertion = 100;

        ResizeMeasurement _measurementUnit = ResizeMeasurement.Percentage;

        /// <summary>
        /// The custom size in pixels, whatever unit is on display. In Pixels mode it must lie
        /// within the spinner range of 0 to 50,000,000, or assigning it to the spinner throws.
        /// </summary>
        public int CustomInPixels = 0;

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.NumericUpDown updPercent;
        private System.Windows.Forms.NumericUpDown updCustom;

        private bool bCustomChanged = false;

        /// <summary>
        /// Starts true, so no SettingsChanged events fire until the owner sets IsStartup to false
        /// after filling in the initial values.
        /// </summary>
        public bool m_bIsStartup = true;

        public ctlDimensionPicker()
        {
            InitializeComponent();
            this.updPercent.ValueChanged += new System.EventHandler(this.updPercent_ValueChanged);
            this.updCustom.ValueChanged += new System.EventHandler(this.updCustom_ValueChanged);
        }

        /// <summary>
        /// Add and remove retry in a loop. Each pass builds a new delegate from the last value read
        /// and swaps it in only if the field is unchanged, so a concurrent subscribe or unsubscribe
        /// is never lost.
        /// </summary>
        public event EventHandler SettingsChanged
        {
            add
            {
                EventHandler handler = SettingsChangedEventHandler;
                EventHandler curHandler;
                do
                {
                    curHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(curHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref SettingsChangedEventHandler, newHandler, curHandler);
                } while ((object)handler != (object)curHandler);
            }
            remove
            {
                EventHandler handler = SettingsChangedEventHandler;
                EventHandler curHandler;
                do
                {
                    curHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(curHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref SettingsChangedEventHandler, newHandler, curHandler);
                } while ((object)handler != (object)curHandler);
            }
        }

        /// <summary>
        /// Calls subscribers synchronously on the current thread, with this control as sender.
        /// </summary>
        protected virtual void OnSettingsChanged(EventArgs e)
        {
            if (SettingsChangedEventHandler != null)
                SettingsChangedEventHandler(this, e);
        }

        public bool IsStartup
        {
            get { return m_bIsStartup; }
            set { m_bIsStartup = value; }
        }

        /// <summary>
        /// Reads and writes the spinner directly, so nothing else caches the percentage. Values
        /// outside 0 to 999 throw ArgumentOutOfRangeException. A change also raises SettingsChanged
        /// when not in startup.
        /// </summary>
        public int PercentValue
        {
            get
            {
                return ((int)this.updPercent.Value);
            }
            set
            {
                this.updPercent.Value = ((decimal)value);
            }
        }

        /// <summary>
        /// Write-only. It sets this control's background and passes the theme colours to
        /// ThemeHelper, which restyles the child controls.
        /// </summary>
        public bool IsDarkModeEnabled
        {
            set
            {
                _isDarkModeEnabled = value;

                Color backgroundColour = ThemeHelper.GetWindowBackgroundColour(value, false);
                Color textColour = ThemeHelper.GetTextColour(value);

                Color customControlBackground = value ? Colors.DarkWindowBackground : Color.FromArgb(100, 100, 100);
                Color tabPageColour = value ? Colors.GreyBackground : SystemColors.Control;
                Color textBoxColour = value ? Colors.GreyBackground : Color.White;
                Color textBoxTextColour = value ? Colors.GreyBackground : Color.White;
                Color comboBoxColour = value ? Colors.GreyHighlight : Color.White;

                this.BackColor = backgroundColour;

                ThemeHelper.UpdateControlsForTheme(this.Controls, value, textColour, backgroundColour);
            }
        }

        /// <summary>
        /// A stored DPI of zero or less is replaced on read. For example, after setting 0, the next
        /// read stores and returns 100, so conversions always get a positive DPI.
        /// </summary>
        public int DPIForConversion
        {
            get
            {

                if (DPIToUSeForConvertion <= 0)
                {
                    DPIToUSeForConvertion = 100;
                }
                return DPIToUSeForConvertion;
            }
            set
            {
                DPIToUSeForConvertion = value;
            }
        }

        /// <summary>
        /// Setting the unit shows the matching spinner and refills the custom spinner from
        /// CustomInPixels. That assignment raises updCustom_ValueChanged whenever the value
        /// differs, which recomputes CustomInPixels from the converted figure and may raise
        /// SettingsChanged.
        /// </summary>
        public ResizeMeasurement MeasurementUnit
        {
            get
            {
                return this._measurementUnit;
            }
            set
            {
                this._measurementUnit = value;
                switch (value)
                {
                    case ResizeMeasurement.Percentage:
                        {
                            this.updCustom.Visible = false;
                            this.updPercent.Visible = true;
                            break;
                        }
                    // Pixels are whole numbers, so no decimal places are shown.
                    case ResizeMeasurement.Pixels:
                        {
                            this.updCustom.Visible = true;
                            this.updPercent.Visible = false;
                            this.updCustom.DecimalPlaces = 0;
                            this.updCustom.Value = CustomInPixels;
                            this.bCustomChanged = false;
                            break;
                        }
                    // Centimetres and inches show two decimal places, while millimetres below show
                    // none.
                    case ResizeMeasurement.cm:
                        {
                            this.updCustom.Visible = true;
                            this.updPercent.Visible = false;
                            this.updCustom.DecimalPlaces = 2;
                            this.bCustomChanged = false;
                            this.updCustom.Value = DimensionsHelper.PixelsToCmUsingDPI(this.CustomInPixels, this.DPIForConversion);
                            this.bCustomChanged = false;
                            break;
                        }
                    case ResizeMeasurement.inches:
                        {
                            this.updCustom.Visible = true;
                            this.updPercent.Visible = false;
                            this.updCustom.DecimalPlaces = 2;
                            this.bCustomChanged = false;
                            this.updCustom.Value = DimensionsHelper.PixelsToInchesUsingDPI(this.CustomInPixels, this.DPIForConversion);
                            this.bCustomChanged = false;
                            break;
                        }
                    case ResizeMeasurement.mm:
                        {
                            this.updCustom.Visible = true;
                            this.updPercent.Visible = false;
                            this.updCustom.DecimalPlaces = 0;
                            this.bCustomChanged = false;
                            this.updCustom.Value = DimensionsHelper.PixelsToMmUsingDPI(this.CustomInPixels, this.DPIForConversion);
                            this.bCustomChanged = false;
                            break;
                        }
                    // Any other enum value hides both spinners.
                    default:
                        {
                            this.updCustom.Visible = false;
                            this.updPercent.Visible = false;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Converts the shown value back to pixels using the current unit and DPI, keeping
        /// CustomInPixels in pixels even while another unit is displayed.
        /// </summary>
        private void updCustom_ValueChanged(object sender, EventArgs e)
        {
            CustomInPixels = DimensionsHelper.ConvertMeasurementValueToPixels(updCustom.Value, DPIForConversion, _measurementUnit);
            if (!IsStartup)
                this.OnSettingsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Only notifies subscribers, because PercentValue reads the spinner when asked.
        /// </summary>
        private void updPercent_ValueChanged(object sender, EventArgs e)
        {
            if (!IsStartup)
                this.OnSettingsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Divides or multiplies nSize by dRatio, then caps the result at 32000. For example, 20000
        /// × 2.0 gives 40000, which is capped to 32000, and 1000 / 4.0 gives 250.
        /// </summary>
        private double GetNewSizeInPixels(int nSize, bool bUseDivide, double dRatio)
        {
            double dSize = (bUseDivide ? (nSize / dRatio) : nSize * dRatio);
            if (dSize > 32000)
            {
                dSize = 32000;
            }
            return dSize;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only on explicit disposal. The base class
            // disposes the child controls.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.updPercent = new System.Windows.Forms.NumericUpDown();
            this.updCustom = new System.Windows.Forms.NumericUpDown();
            this.SuspendLayout();
            // 
            // updPercent
            // 
            this.updPercent.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.updPercent.Location = new System.Drawing.Point(3, 3);
            this.updPercent.Margin = new System.Windows.Forms.Padding(2);
            this.updPercent.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.updPercent.Name = "updPercent";
            this.updPercent.Size = new System.Drawing.Size(263, 29);
            this.updPercent.TabIndex = 1;
            this.updPercent.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.updPercent.Visible = false;
            // 
            // updCustom
            // 
            this.updCustom.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.updCustom.Location = new System.Drawing.Point(3, 37);
            this.updCustom.Margin = new System.Windows.Forms.Padding(2);
            this.updCustom.Maximum = new decimal(new int[] {
            50000000,
            0,
            0,
            0});
            this.updCustom.Name = "updCustom";
            this.updCustom.Size = new System.Drawing.Size(263, 29);
            this.updCustom.TabIndex = 2;
            this.updCustom.Value = new decimal(new int[] {
            180,
            0,
            0,
            0});
            // 
            // ctlDimensionPicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.updPercent);
            this.Controls.Add(this.updCustom);
            this.Name = "ctlDimensionPicker";
            this.Size = new System.Drawing.Size(268, 66);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
