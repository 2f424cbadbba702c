using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
    // Each test runs the Civil 3D stand-in in a folder of its own: the static constructor runs once a process.
    public class ProxyTests : IDisposable
    {
        static readonly String Built = AppDomain.CurrentDomain.BaseDirectory;
        static readonly String Template = File.ReadAllText(Path.Combine(Built, "ProxyDllTemplate.tpl"));

        /// <summary>
        /// Every test instance gets its own random folder name, so copies and proxy DLLs never
        /// carry over between tests.
        /// </summary>
        readonly String _host = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ProxyTests()
        {
            Directory.CreateDirectory(_host);
            foreach (String file in new[] { "Civil3D.exe", "Subassembly.dll" })
                File.Copy(Path.Combine(Built, file), Path.Combine(_host, file));
        }

        public void Dispose() => Directory.Delete(_host, true);

        String TemplatePath => Path.Combine(_host, "ProxyDllTemplate.tpl");
        String ProxyDll => Path.Combine(_host, "c6a7321f7925435b9739fc55ce8c069c_Proxy.dll");

        String Run(int exitCode, String calls)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "Civil3D.exe " + calls)
            {
                WorkingDirectory = _host, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Reading stderr asynchronously while stdout is read to its end keeps either full
                // pipe from blocking the child process.
                String stderr = process.StandardError.ReadToEndAsync().Result;
                String output = process.StandardOutput.ReadToEnd() + stderr;
                process.WaitForExit();
                // On a wrong exit code, the failure message shows everything the process printed.
                Assert.True(exitCode == process.ExitCode, output);
                return output;
            }
        }

        [Fact]
        public void EachCallRunsTheCompiledProxy()
        {
            File.WriteAllText(TemplatePath, Template);
            String values = " RStO12_Tafel_1_Zeile_1_V2020 c6a7321f7925435b9739fc55ce8c069c 13.0.613.0\n";
            Assert.Equal("GetLogicalNames" + values + "GetInputParameters" + values + "GetOutputParameters" + values + "Draw" + values,
                Run(0, "GetLogicalNames GetInputParameters GetOutputParameters Draw"));
            Assert.True(File.Exists(ProxyDll));
        }

        [Fact]
        public void RecompilesOnlyWhenTheTemplateIsNewer()
        {
            File.WriteAllText(TemplatePath, Template);
            String first = Run(0, "Draw");
            File.WriteAllText(TemplatePath, Template.Replace("%Version_Proxy%", "%Version_Proxy% changed"));
            // The template is older than the DLL, so the old proxy is reused and the edit does not
            // show.
            File.SetLastWriteTime(TemplatePath, File.GetLastWriteTime(ProxyDll).AddMinutes(-1));
            Assert.Equal(first, Run(0, "Draw"));
            // Now the template is newer, so the proxy is rebuilt and the output ends with "
            // changed".
            File.SetLastWriteTime(TemplatePath, File.GetLastWriteTime(ProxyDll).AddMinutes(1));
            String changed = Run(0, "Draw");
            Assert.Equal(first.TrimEnd() + " changed", changed.TrimEnd());
            // With no template at all, the existing proxy DLL is still used.
            File.Delete(TemplatePath);
            Assert.Equal(changed, Run(0, "Draw"));
        }

        [Fact]
        public void TemplateThatDoesNotCompileFails()
        {
            // The placeholder alone cannot make this compile, so the run must exit with 1 and
            // report the failure.
            File.WriteAllText(TemplatePath, "not C# %SubassemblyClassName_Proxy%");
            Assert.Contains("Failed to compile assembly from source!", Run(1, "Draw"));
        }
    }
}
