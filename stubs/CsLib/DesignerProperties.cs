// Stand-in for the visual designer check of CsLib, the outside helper library, which is not to be
// had here. This process is never inside a visual designer.
namespace CsLib
{
    public static class DesignerProperties
    {
        public static bool IsInDesignMode
        {
            get { return false; }
        }
    }
}
