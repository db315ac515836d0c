using System.Windows;

namespace AutoUpdate
{
    /// <summary>
    /// App.xaml 的交互逻辑: AutoUpdate.exe &lt;version&gt; &lt;vfrom&gt;
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow(e.Args[0], e.Args[1]).Show();
        }
    }
}
