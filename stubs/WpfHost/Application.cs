// Stand-in for the Application class of the WPF host application, which Mono does not have.
namespace System.Windows
{
    public class Application
    {
        /// <summary>
        /// The host creates its Application once, and that one is Current.
        /// </summary>
        public Application()
        {
            Current = this;
        }

        /// <summary>
        /// Null until the host has created its Application.
        /// </summary>
        public static Application Current { get; private set; }
    }
}
