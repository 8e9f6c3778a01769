using System.Windows;

namespace DALVARIO.ExternalUpdater
{
    public partial class App : Application
    {
    }
}
