/*
 * Compiles small plugin assemblies at run time into a folder beside the loader's assembly, then
 * checks how LoadPlugins orders and filters them. Each assembly holds a direct ACCPlugin subclass
 * and a Child subclass of it. Four results from four files means only direct subclasses are
 * loaded. TuneUp and CheckUp must come first in that order, and every plugin must carry the
 * requested model type. With the last argument true, the agent file must be left out.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alririo.CareCenter.Plugin;
using Microsoft.CSharp;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// {0} is the class name, and the doubled braces become single braces after string.Format.
        /// For "OtherPlugin", the source declares OtherPlugin and OtherPluginChild.
        /// </summary>
        private const string PluginSource =
            "using System.Collections.Generic; using Alririo.CareCenter.Plugin;" +
            "public class {0} : ACCPlugin {{" +
            " public override PluginType GetPluginType() {{ return PluginType.TuneUp; }}" +
            " public override object GetUITile(TileSize tileSize) {{ return null; }}" +
            " public override object GetUIComponent(string parameter) {{ return null; }}" +
            " public override string GetName() {{ return \"{0}\"; }}" +
            " public override void Release() {{ }} }}" +
            "public class {0}Child : {0} {{ }}";

        /// <summary>
        /// Writes the assembly to disk and references the ACCPlugin assembly so the base type
        /// resolves. Any compiler error fails the test, with all messages joined in the assert
        /// text.
        /// </summary>
        private static void Compile(string folder, string fileName, string className)
        {
            CompilerParameters options = new CompilerParameters
            {
                OutputAssembly = Path.Combine(folder, fileName),
                GenerateInMemory = false
            };
            options.ReferencedAssemblies.Add(typeof(ACCPlugin).Assembly.Location);
            options.ReferencedAssemblies.Add("System.dll");
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, string.Format(PluginSource, className));
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>().Select(e => e.ToString())));
        }

        [Fact]
        public void LoadsDirectSubclassesInSequenceOrderAndDropsAgentInSMode()
        {
            string baseDir = Path.GetDirectoryName(typeof(Loader).Assembly.Location);
            // An eight-character random suffix keeps runs apart. Only the folder name is passed to
            // LoadPlugins, and the folder itself is created in the loader's directory.
            string folderName = "PlugTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(baseDir, folderName);
            Directory.CreateDirectory(folder);
            try
            {
                Compile(folder, "A_Other.dll", "OtherPlugin");
                Compile(folder, "B_CheckUp.dll", "CheckUpPlugin");
                Compile(folder, "C_TuneUp.dll", "TuneUpPlugin");
                Compile(folder, "QuateLin_AOMAgent.dll", "AgentPlugin");

                List<ACCPlugin> normal = Loader.Instance.LoadPlugins(folderName, ACCPlugin.ModelType.Consumer, false);
                string[] names = normal.Select(p => p.GetName()).ToArray();
                Assert.Equal(4, names.Length);
                // TuneUp comes before CheckUp although B_CheckUp sorts before C_TuneUp, so the
                // order does not follow file names.
                Assert.Equal(new[] { "TuneUpPlugin", "CheckUpPlugin" }, names.Take(2).ToArray());
                // The other two are sorted before comparing, because their order is not asserted.
                Assert.Equal(new[] { "AgentPlugin", "OtherPlugin" }, names.Skip(2).OrderBy(n => n).ToArray());
                Assert.All(normal, p => Assert.Equal(ACCPlugin.ModelType.Consumer, p.bModelType));

                List<ACCPlugin> sMode = Loader.Instance.LoadPlugins(folderName, ACCPlugin.ModelType.Consumer, true);
                Assert.DoesNotContain(sMode, p => p.GetName() == "AgentPlugin");
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
