namespace Evvevia.Imaging
{
    /// <summary>
    /// How the target size is applied. The resize panel offers the first five: Factor fits the
    /// photo inside the target keeping its aspect ratio; FitExact gives exactly the target size,
    /// the photo fitted inside and the rest padded; SideSize sizes the photo by one side;
    /// CropSize cuts a target-sized piece out of the photo without scaling; CropFull scales the
    /// photo to cover the target and cuts off what lies outside. The last five are the names of
    /// the older settings vocabulary; Processor treats them as Factor, Factor without keeping the
    /// aspect ratio, CropFull, SideSize and FitExact.
    /// </summary>
    public enum ResizeMode { Factor, FitExact, SideSize, CropSize, CropFull, Fit, Stretch, Crop, Side, Pad }

    /// <summary>
    /// The unit of a size. The resize panel offers pixels, percent, centimetres or inches (by the
    /// user's region) and a maximum file size in bytes or kilobytes; millimetres are for the
    /// dimension picker.
    /// </summary>
    public enum ResizeMeasurement { Pixels, Percentage, cm, inches, mm, MaxImageSizeBytes, MaxImageSizeKilobytes }

    /// <summary>
    /// The entries of the resize panel's preset list, in its order (headings included), then
    /// Small, the default of settings that never chose a preset.
    /// </summary>
    public enum PresetOptionType
    {
        ScreenSize, Square, P1600x1200, P1280x1024, P1280x960, P1024x768, P1024x640,
        LandscapeHeading, P800x600, P800x480, MP0_2Landscape, P512x384, P512x342, P480x300, P320x240, P320x200,
        P288x240, P240x400, P240x320Palm, P160x96, P176x144, P160x120, P128x96, P128x64,
        PortraitHeading, R4x3, R3x3, R7x3, R5x3, R5x4, R5x5, R7x5, R3x2, R8x5, R9x5, R16x9, R16x10, R16x15, R21x9,
        P240x320Motorola, P176x220, P120x130Nokia3410, P120x130Nokia8310, P89x76, P101x80, P120x68,
        MP0_3, MP0_5Yahoo, MP0_5, MP0_8, MP1, MP1Yahoo, MP1_2, MP1_4, MP1_3, MP1_8, MP2, MP3, MP3_1, MP4, MP5, MP6, MP7, MP8, MP10, MP12,
        HD720, HD1080,
        Small
    }

    /// <summary>
    /// Where the photo sits inside a padded target, or which part of it a crop keeps.
    /// </summary>
    public enum AnchorPosition { TopLeft, TopCenter, TopRight, MiddleLeft, Center, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    /// <summary>
    /// A plain resize, or a resize followed by a quarter turn clockwise or anticlockwise.
    /// </summary>
    public enum ResizeOptionType { Resize, Rotate90, Rotate90Left }

    /// <summary>
    /// The side a side resize sets, in the order of the resize panel's side list.
    /// </summary>
    public enum ResizeBySideType { LargestSide, SmallestSide, Width, Height }

    public enum CropResizeOrderType { CropThenResize, ResizeThenCrop }
}
