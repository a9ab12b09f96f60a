/*
 * Holds one set of image resize and crop options that XmlSerializer reads and writes as XML
 * attributes. Types that can't be written as plain attributes stay in private fields: the padding
 * color and the custom crop point. They are written through public int proxy properties that read
 * and write those same fields. MaintainAspectRatio is not stored but computed from ResizeMode.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace Evvevia.Imaging
{
    #region CombinedCropAndResizeSettings

    /// <summary>
    /// Each attribute name is the key in stored XML, so renaming one stops older XML from loading
    /// into that member.
    /// </summary>
    [Serializable()]
    public class ResizeSettings
    {
        //Resize
        [XmlAttribute("resizemode")]
        public ResizeMode ResizeMode;
        [XmlAttribute("measurementtype")]
        public ResizeMeasurement MeasurementType;
        [XmlAttribute("presettype")]
        public PresetOptionType PresetType = PresetOptionType.Small;
        [XmlAttribute("fitatposition")]
        public AnchorPosition FitAtPosition = AnchorPosition.Center;
        
        /// <summary>
        /// Shared by PaddingBackColor and PaddingBackColorArgb, so a change through either is seen
        /// by the other.
        /// </summary>
        private Color _paddingbackcolor = Color.Black;
        [XmlAttribute("width")]
        public decimal Width = 640;
        [XmlAttribute("height")]
        public decimal Height = 480;
        [XmlAttribute("percentwidth")]
        public int PercentWidth = 100;
        [XmlAttribute("percentheight")]
        public int PercentHeight = 100;
        [XmlAttribute("sidemeasurementtype")]
        public ResizeMeasurement SideMeasurementType;
        [XmlAttribute("resizeoption")]
        public ResizeOptionType ResizeOption;
        [XmlAttribute("sidetype")]
        public ResizeBySideType SideType;
        [XmlAttribute("customside")]
        public decimal CustomSide = 640;
        [XmlAttribute("percentside")]
        public int PercentSide = 100;
        [XmlAttribute("donotenlargeifsmaller")]
        public bool DoNotEnlargeIfSmaller;
        [XmlAttribute("reversewidthandheightbyorientation")]
        public bool ReverseWidthAndHeightForOrientation;


        //Crop options
        [XmlIgnore]
        public Color PaddingBackColor
        {
            get
            {
                return _paddingbackcolor;
            }
            set
            {
                _paddingbackcolor = value;
            }
        }

        /// <summary>
        /// Only this int form of the padding color goes into XML; PaddingBackColor is ignored by
        /// the serializer.
        /// </summary>
        [XmlAttribute("paddingbackcolorargb")]
        public int PaddingBackColorArgb
        {
            get
            {
                return _paddingbackcolor.ToArgb();
            }
            set
            {
                // FromArgb(0) gives a color with all four parts zero, which is swapped for the
                // named Color.Transparent. Reading back then returns Transparent.ToArgb(),
                // 0x00FFFFFF, not 0. Any other value, such as fully transparent red, is kept as
                // given.
                _paddingbackcolor = Color.FromArgb(value);
                //If it is fully transparent, save transparent.
                if (_paddingbackcolor.R == 0 && _paddingbackcolor.G == 0 && _paddingbackcolor.B == 0 && _paddingbackcolor.A == 0) _paddingbackcolor = Color.Transparent;
            }
        }

        [XmlAttribute("cropmeasurementtype")]
        public ResizeMeasurement CropMeasurementType;

        [XmlIgnore]
        public bool MaintainAspectRatio
        {
            get
            {
                // Stretch is the only mode that returns false; every other mode, including unknown
                // values, keeps the aspect ratio.
                switch (ResizeMode)
                {
                    case ResizeMode.Fit: return true;
                    case ResizeMode.Stretch: return false;
                    case ResizeMode.Crop: return true;
                    case ResizeMode.Side: return true;
                    case ResizeMode.Pad: return true;
                    default: return true;
                }
            }
        }

        [XmlIgnore]
        private Point _customcropxycoordinates = new Point(0, 0);

        [XmlIgnore]
        public Point CustomCropXYCoordinates
        {
            get
            {
                return _customcropxycoordinates;
            }
            set
            {
                _customcropxycoordinates = value;
            }
        }

        /// <summary>
        /// The X and Y proxies expose the two halves of the crop point as separate attributes,
        /// because a Point can't be written as one attribute.
        /// </summary>
        [XmlAttribute("customcropxposition")]
        public int CustomCropXPosition
        {
            get
            {
                return _customcropxycoordinates.X;
            }
            set
            {
                // Assigning X in place works only because the point is a field; through a property
                // a copy of the struct would be changed instead.
                _customcropxycoordinates.X = value;
            }
        }

        [XmlAttribute("customcropyposition")]
        public int CustomCropYPosition
        {
            get
            {
                return _customcropxycoordinates.Y;
            }
            set
            {
                _customcropxycoordinates.Y = value;
            }
        }

        [XmlAttribute("usecustomcropxycoordinates")]
        public bool UseCustomCropXYCoordinates;
        /// <summary>
        /// These crop values mirror the resize fields above, with the same 640 by 480 and 100
        /// percent defaults.
        /// </summary>
        [XmlAttribute("cropwidth")]
        public decimal CropWidth = 640;
        [XmlAttribute("cropheight")]
        public decimal CropHeight = 480;
        [XmlAttribute("croppercentwidth")]
        public int CropPercentWidth = 100;
        [XmlAttribute("croppercentheight")]
        public int CropPercentHeight = 100;
        [XmlAttribute("cropdonotenlargeifsmaller")]
        public bool CropDoNotEnlargeIfSmaller = false;
        [XmlAttribute("cropreversewidthandheightbyorientation")]
        public bool CropReverseWidthAndHeightForOrientation = false;
        [XmlAttribute("croppresettype")]
        public PresetOptionType CropPresetType = PresetOptionType.Small;
        [XmlAttribute("cropxyposition")]
        public AnchorPosition CropXYPosition = AnchorPosition.Center;
        [XmlAttribute("cropmaintainaspectratio")]
        public bool CropMaintainAspectRatio;
        [XmlAttribute("cropresizeorder")]
        public CropResizeOrderType CropResizeOrder;
    }

    #endregion
}
