// Stand-in for the third-party RibbonStyle.RibbonMenuButton control, whose source the project
// does not hold: a plain Button that carries the appearance properties the designers set. The
// real control paints rounded, fading ribbon buttons from them; this one keeps them as settings
// and shows an ordinary flat button.
using System.Drawing;
using System.Windows.Forms;

namespace RibbonStyle
{
    public class RibbonMenuButton : Button
    {
        public enum e_arrow { none, ToRight, ToDown }
        public enum e_groupPos { None, Left, Center, Right, Top, Bottom }
        public enum e_imagelocation { Top, Bottom, Left, Right, None }
        public enum e_showbase { Yes, No }
        public enum e_splitbutton { No, Yes }

        public e_arrow Arrow { get; set; }
        public Color ColorBase { get; set; }
        public Color ColorBaseStroke { get; set; }
        public Color ColorOn { get; set; }
        public Color ColorOnStroke { get; set; }
        public Color ColorPress { get; set; }
        public Color ColorPressStroke { get; set; }
        public int FadingSpeed { get; set; }
        public e_groupPos GroupPos { get; set; }
        public e_imagelocation ImageLocation { get; set; }
        public int ImageOffset { get; set; }
        public bool IsPressed { get; set; }
        public bool KeepPress { get; set; }
        public Point MaxImageSize { get; set; }
        public Point MenuPos { get; set; }
        public int Radius { get; set; }
        public e_showbase ShowBase { get; set; }
        public bool ShowBorder { get; set; }
        public e_splitbutton SplitButton { get; set; }
        public int SplitDistance { get; set; }
        public string Title { get; set; }
    }
}
