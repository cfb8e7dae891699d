/*
 * Describes one gallery category: a name used to match it, a caption to show, and whether it can
 * collapse and starts expanded. Without arguments it is not expandable and starts expanded. The
 * name-only constructor uses the name as caption.
 */
namespace Ralvidor.CommonData.GallerySupport
{
    /// <summary>
    /// Дескриптор категории галереи (свернута/развернута)
    /// </summary>
    public sealed class CategoryDescription
    {
        public string Name
        {
            get;
            set;
        }

        public string Caption
        {
            get;
            set;
        }

        public bool Expandable
        {
            get;
            set;
        }

        public bool Expanded
        {
            get;
            set;
        }

        public CategoryDescription()
        {
            Expandable = false;
            Expanded = true;
        }

        public CategoryDescription(string Name, string Caption, bool Expandable = false, bool Expanded = true)
        {
            this.Name = Name;
            this.Caption = Caption;
            this.Expandable = Expandable;
            this.Expanded = Expanded;
        }

        public CategoryDescription(string Name, bool Expandable = false, bool Expanded = true)
        {
            this.Name = Name;
            this.Caption = Name;
            this.Expandable = Expandable;
            this.Expanded = Expanded;
        }
    }
}
