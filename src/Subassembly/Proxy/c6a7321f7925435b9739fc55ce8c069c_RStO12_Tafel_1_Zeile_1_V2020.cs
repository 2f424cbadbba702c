/*
 * Makes sure a compiled proxy library sits next to this assembly, loads it, and forwards four
 * parameterless calls to one object created from it. The static constructor rebuilds the library
 * from a text template beside the host executable when the library is missing or older than the
 * template. It then loads the library and caches one instance and four method handles. Every
 * instance method invokes one of those handles on that single instance. All state is static, so it
 * is set up once per application domain and shared by every instance.
 */
using System;
using System.Reflection;

namespace Subassembly
{
    
    class RStO12_Tafel_1_Zeile_1_V2020
    {
        static RStO12_Tafel_1_Zeile_1_V2020()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The proxy library is expected in the folder of the assembly running this code.
            String directoryForLibraryDLLs = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String path = System.IO.Path.Combine(directoryForLibraryDLLs, "c6a7321f7925435b9739fc55ce8c069c_Proxy.dll");

            // The template is looked up beside the host process's executable, not beside this
            // assembly.
            String directoryForAutoCADExeOrDLLs = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            String proxyTemplate = System.IO.Path.Combine(directoryForAutoCADExeOrDLLs, "ProxyDllTemplate.tpl");

            bool needToRecompile = false;
            if (!System.IO.File.Exists(path))
            {
                needToRecompile = true;
            }
            else
            {
                //If the template file is newer than the compiled DLL, then we should recomple.
                if (System.IO.File.Exists(proxyTemplate) == true)
                {
                    // A rebuild happens only when the library is strictly older than the template:
                    // a library written at 10:00 and a template at 10:05 triggers one, but equal
                    // times do not.
                    DateTime proxyDllWriteTime = System.IO.File.GetLastWriteTime(path);
                    DateTime proxyTemplateWriteTime = System.IO.File.GetLastWriteTime(proxyTemplate);
                    if (proxyDllWriteTime < proxyTemplateWriteTime)
                        needToRecompile = true;
                }
                else
                {
                    //We dont have a template. Then just use the existing proxy DLL.
                }

            }

            if (needToRecompile == true)
            {
                String template = System.IO.File.ReadAllText(proxyTemplate);
                // The filled-in class name must match the type name that InitializeMethods later
                // asks for.
                String sourceCodes = template
                    .Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_1_Zeile_1_V2020")
                    .Replace("%XamlFileName_Proxy%", "c6a7321f7925435b9739fc55ce8c069c" )
                    .Replace("%Version_Proxy%", "13.0.613.0");
                String[] assembliesReferenced = new String[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                // The old library is removed first so the compiler writes a fresh file at the same
                // path.
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
                // Compile errors throw here, inside the static constructor, so the class fails to
                // initialize.
                CompileCodes(sourceCodes, assembliesReferenced, path);
            }

            InitializeMethods(path);
        }

        private static void InitializeMethods(String dllFile)
        {
            try
            {
                Assembly asm = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, and the catch below
                // absorbs that.
                Type t = asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_1_Zeile_1_V2020", true);

                // Lookup is by name only, and GetMethod returns null when no public method has
                // that name.
                _DrawMethod = t.GetMethod("Draw");
                _GetLogicalNamesMethod = t.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = t.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = t.GetMethod("GetOutputParameters");

                // One shared object, created through its parameterless constructor, serves calls
                // from every instance of this class.
                _subassemblyProxy = Activator.CreateInstance(t);
            }
            catch (Exception)
            {
                // Ignore the failure and proceed
            }
        }

        private static void CompileCodes(String sourceCodes, String[] assembliesReferenced, String outputDLLPath)
        {
            // The output goes to outputDLLPath, and the final true asks for debug information.
            System.CodeDom.Compiler.CompilerParameters options = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            options.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults result = provider.CompileAssemblyFromSource(options, sourceCodes);
                if (result.Errors.HasErrors == true)
                {
                    // The compiler's error collection is appended to the message.
                    throw new ApplicationException("Failed to compile assembly from source!" + result.Errors.ToString());
                }
            }
        }

        public void Draw()
        {
            // The call passes no arguments, and any return value is discarded.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }


        /// <summary>
        /// These fields are assigned only by the static constructor and InitializeMethods.
        /// </summary>
        private static Object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;
    }
}
