using System.Windows;

namespace ExempleMclib
{
    public partial class App : Application
    {
    }
}
