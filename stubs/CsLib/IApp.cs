// Stand-in for the application interface of CsLib, the outside helper library, which is not to be
// had here. The host application implements it.
namespace CsLib
{
    public interface IApp
    {
        string ProductIdentificationPrefix { get; }

        IInterlocution TheInterlocution { get; }
    }

    /// <summary>
    /// What the application says to the user.
    /// </summary>
    public interface IInterlocution
    {
        string GetAnExpressionOfDismay();
    }
}
