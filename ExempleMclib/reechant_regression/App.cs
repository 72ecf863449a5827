/*
 * Declares an empty WPF Application subclass in its own namespace.
 */
namespace reechant_regression
{
    public class App : System.Windows.Application
    {
    }
}
