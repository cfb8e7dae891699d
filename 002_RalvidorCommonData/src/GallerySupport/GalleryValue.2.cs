/*
 * A typed gallery item: the constructor passes the display data to the base GalleryValue and keeps
 * the value, which GetValue returns as object.
 */
namespace Ralvidor.CommonData.GallerySupport
{
    public class GalleryValue<T> : GalleryValue
    {
        public GalleryValue(T value, string user_value, System.Drawing.Image Thumbnail, string category, string ToolTip, GalleryValueFlags flags)
            : base(user_value, Thumbnail, category, ToolTip, flags)
        {
            this.Value = value;
        }

        public override object GetValue() { return Value; }

        public T Value { get; private set; }
    }
}
