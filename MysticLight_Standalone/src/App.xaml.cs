using System.Windows;

namespace MysticLight_Standalone
{
    public partial class App : Application
    {
    }
}
