namespace Evvevia.Common
{
    /// <summary>
    /// Where a photo fitted into a padded canvas sits; the members match AnchorPosition one for
    /// one, as the resize panel casts between the two.
    /// </summary>
    public enum ResizeToFitPosition { TopLeft, TopCenter, TopRight, MiddleLeft, Center, MiddleRight, BottomLeft, BottomCenter, BottomRight }
}
