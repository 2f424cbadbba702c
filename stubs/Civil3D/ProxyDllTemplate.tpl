// Stand-in for the proxy template that Civil 3D keeps beside its exe: the subassembly puts in
// its class name, XAML file name and version, and compiles this into its proxy DLL.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw() { Write("Draw"); }
        public void GetLogicalNames() { Write("GetLogicalNames"); }
        public void GetInputParameters() { Write("GetInputParameters"); }
        public void GetOutputParameters() { Write("GetOutputParameters"); }

        private static void Write(string call)
        {
            System.Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
