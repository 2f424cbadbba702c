// Stand-in for Autodesk Civil 3D: it loads the subassembly by class name, as Civil 3D does,
// creates it and invokes each method named on the command line, in order.
using System;

namespace Civil3D
{
    static class Program
    {
        static void Main(String[] args)
        {
            Type type = Type.GetType("Subassembly.RStO12_Tafel_1_Zeile_1_V2020, Subassembly", true);
            Object subassembly = Activator.CreateInstance(type);
            foreach (String method in args)
                type.GetMethod(method).Invoke(subassembly, null);
        }
    }
}
