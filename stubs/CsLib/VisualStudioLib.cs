// Stand-in for the Visual Studio helper of CsLib, the outside helper library, which is not to be
// had here. Visual Studio is not here either.
namespace CsLib
{
    using System;

    public static class VisualStudioLib
    {
        public static void VstClearOutputWindow()
        {
            Console.WriteLine("There is no Visual Studio output window to clear.");
        }
    }
}
