using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using Xunit;

namespace HELMediator.Tests
{
    public class ExportTests : SceneTest
    {
        [Fact]
        public async Task ExportsTheHierarchy()
        {
            var root = Node("Root");
            Node("First", root, 1, 2, 3);
            var box = Node("Second", root, -1, 0, 0).AddComponent<UnityEngine.BoxCollider>();
            box.center = new UnityEngine.Vector3(0, 0.5f, 0);
            box.size = new UnityEngine.Vector3(2, 1, 3);

            var heoRoot = await Export(root);

            Assert.Equal("Root", heoRoot.GetName());
            Assert.Contains(heoRoot.GetHEOComponentList(), component => component is IHEOLightmapComponent);
            var children = heoRoot.GetChildObjectList();
            Assert.Equal(new[] { "First", "Second" }, children.Select(child => child.GetName()));
            Assert.Equal(new Vector3(1, 2, 3), children[0].GetTransform().Position);
            Assert.Equal(new Vector3(-1, 0, 0), children[1].GetTransform().Position);
            var heoBox = Storage<IHEOColliderComponent>(children[1]).Get<CHEOBoxCollider>("HEOBoxCollider");
            Assert.Equal(new Vector3(0, 0.5f, 0), heoBox.Center);
            Assert.Equal(new Vector3(2, 1, 3), heoBox.Size);
        }
    }
}
