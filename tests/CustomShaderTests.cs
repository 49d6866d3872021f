/*
 * Checks HELCustomShaderProvider.Compile on temporary HCSL files. A shader that uses a library
 * compiles to a ShaderLab file that starts with the shader's name and has the library code ahead
 * of its own, and the number of libraries is logged. A blank source or an empty path returns
 * false, and for the blank source an error is logged and no file is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using HELMediator.ProvideModule;
using Xunit;

namespace HELMediator.Tests
{
    public class CustomShaderTests : SceneTest
    {
        [Fact]
        public async Task CompilesHcslToShaderLab()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            string Write(string name, string text)
            {
                File.WriteAllText(Path.Combine(folder, name), text);
                return Path.Combine(folder, name);
            }
            var library = Write("Lighting.hcsl", "float Lambert(float3 n, float3 l) { return dot(n, l); }");
            var toon = Write("Toon.hcsl", "float4 frag() { return Lambert(n, l); }");
            var empty = Write("Empty.hcsl", " \n");
            // refused starts at true so that the later Assert.False shows Compile really returned
            // false.
            var (compiled, refused) = (false, true);

            // Both calls run inside Log so that their messages are captured for the Contains
            // checks.
            var log = await Log(() => Task.Run(() =>
            {
                compiled = HELCustomShaderProvider.Compile(toon, Path.Combine(folder, "Toon.shader"), new List<string> { library });
                refused = HELCustomShaderProvider.Compile(empty, Path.Combine(folder, "Empty.shader"), new List<string>());
            }));

            Assert.True(compiled);
            var shaderLab = File.ReadAllText(Path.Combine(folder, "Toon.shader"));
            Assert.StartsWith("Shader \"Toon\"", shaderLab);
            // Lambert from the library must come before frag, which calls it.
            Assert.True(shaderLab.IndexOf("Lambert(float3 n") < shaderLab.IndexOf("frag()"));
            Assert.Contains("Toon.hcsl: compiled with 1 libraries", log);
            Assert.False(refused);
            Assert.False(File.Exists(Path.Combine(folder, "Empty.shader")));
            Assert.Contains("Empty.hcsl: error: the HCSL source is empty", log);
            // An empty source path is expected to return false.
            Assert.False(HELCustomShaderProvider.Compile("", Path.Combine(folder, "None.shader"), new List<string>()));
        }
    }
}
