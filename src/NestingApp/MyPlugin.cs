using System.IO;
using GrxCAD.Runtime;

[assembly: ExtensionApplication(typeof(NestingApp.MyPlugin))]

namespace NestingApp
{
    /// <summary>
    /// The class the host creates when it loads NestingApp.dll: it loads the settings and notes
    /// the folder the plug-in was loaded from, where the menu templates lie.
    /// </summary>
    public class MyPlugin : IExtensionApplication
    {
        public static Configs2 Config2;
        public static string _modulepath;

        public void Initialize()
        {
            Config2 = new Configs2();
            Config2.LoadSettings();
            _modulepath = Path.GetDirectoryName(typeof(MyPlugin).Assembly.Location);
        }

        public void Terminate()
        {
        }
    }
}
