// Stand-in for the XamlParseException of the WPF host application, which Mono does not have.
namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
    }
}
