/*
 * Base class for the exporter tests. Node creates GameObjects and records the parentless ones in
 * m_Roots, NewMesh and Skin build meshes and skinned renderers, Export runs CHEOExporter with
 * Draco off unless settings are given, Log captures console output, and Storage reaches a
 * component's data storage. xUnit creates a new instance for each test and calls Dispose after it.
 * Dispose destroys the recorded roots and resets the lightmaps and build target, the global state
 * that tests change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HEOExporter;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stand-in's scene and settings are global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HELMediator.Tests
{
    // Builds scenes as the Unity editor would and clears them after each test.
    public abstract class SceneTest : IDisposable
    {
        /// <summary>
        /// Only parentless objects are recorded, because destroying a root also destroys its
        /// children.
        /// </summary>
        private readonly List<GameObject> m_Roots = new List<GameObject>();

        protected GameObject Node(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
        {
            var gameObject = new GameObject(name);
            if (parent != null)
                gameObject.transform.parent = parent.transform;
            else
                m_Roots.Add(gameObject);
            // The position is set after parenting, so x, y and z are relative to the parent.
            gameObject.transform.localPosition = new Vector3(x, y, z);
            return gameObject;
        }

        /// <summary>
        /// Submesh i gets submeshes[i]. With no index arrays the mesh holds only vertices, which is
        /// enough where a test needs just bounds or a material carrier.
        /// </summary>
        protected static Mesh NewMesh(Vector3[] vertices, params int[][] submeshes)
        {
            var mesh = new Mesh { vertices = vertices };
            for (int i = 0; i < submeshes.Length; i++)
                mesh.SetTriangles(submeshes[i], i);
            return mesh;
        }

        // Bound in the bones' current pose; the first bone is the root bone.
        protected static SkinnedMeshRenderer Skin(GameObject node, Mesh mesh, params GameObject[] bones)
        {
            var skin = node.AddComponent<SkinnedMeshRenderer>();
            // Each bind pose is inverse(bone world) * node world, so the mesh is undeformed in the
            // current pose. For example, BoneB at (0, 2, 0) with the node at the origin gets a
            // bind pose translating by (0, -2, 0).
            mesh.bindposes = bones.Select(bone => bone.transform.localToWorldMatrix.inverse * node.transform.localToWorldMatrix).ToArray();
            skin.sharedMesh = mesh;
            skin.bones = bones.Select(bone => bone.transform).ToArray();
            // At least one bone is required here, or the indexing throws.
            skin.rootBone = skin.bones[0];
            return skin;
        }

        /// <summary>
        /// The export settings pass through as given, including null.
        /// </summary>
        protected static Task<CHEOGameObject> Export(GameObject root, HEODracoSettings draco = null, HEOExportSettings settings = null)
            => CHEOExporter.Export(root, draco ?? new HEODracoSettings(false, 0, 0, 0, 0), settings);

        protected static void Near(System.Numerics.Vector3[] expected, System.Numerics.Vector3[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.True(System.Numerics.Vector3.Distance(expected[i], actual[i]) < 1e-5f, $"expected {expected[i]}, got {actual[i]}");
        }

        // What the action writes to the console (Debug writes there).
        protected static async Task<string> Log(Func<Task> action)
        {
            // The original writer is restored in finally, so a throwing action cannot leave later
            // output redirected; the exception still propagates and no log is returned.
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                await action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        // The storage of the node's first component of that kind.
        protected static CHEOInternalDataStorage Storage<T>(CHEOGameObject node) where T : IHEOComponent
            => node.GetHEOComponentList().OfType<T>().First().InternalDataStorage;

        public void Dispose()
        {
            foreach (var root in m_Roots)
                Object.DestroyImmediate(root);
            // Tests set lightmaps and the Android build target, so both go back to the defaults
            // the next test expects.
            LightmapSettings.lightmaps = new LightmapData[0];
            UnityEditor.EditorUserBuildSettings.activeBuildTarget = UnityEditor.BuildTarget.StandaloneWindows64;
        }
    }
}
