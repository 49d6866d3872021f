// Plays the Unity editor's part: builds a small scene, exports it and prints the HEO tree that comes back.
using System;
using System.Linq;
using HEOExporter;
using HEOExporter.HEO;
using UnityEngine;
using UnityEngine.Rendering;

// World is the object handed to Export at the end; Cube and Sun are parented under it, so the
// exported tree has World as its root.
var world = new GameObject("World");

var cube = new GameObject("Cube");
cube.transform.parent = world.transform;
cube.transform.localPosition = new Vector3(0, 0.5f, 2);
var mesh = new Mesh { name = "Quad" };
// Four corners of a 1-by-1 square in the z = 0 plane, centred on the object's origin; the
// triangles 0-1-2 and 0-2-3 set next cover it as submesh 0.
mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
mesh.SetTriangles(new[] { 0, 1, 2, 0, 2, 3 }, 0);
cube.AddComponent<MeshFilter>().sharedMesh = mesh;
// The shader is named Standard, which GetShaderType maps to HEO_SHADER_STANDARD, and it declares
// _Color, the property Print reads from each material.
var material = new Material(new Shader("Standard", ("_Color", ShaderPropertyType.Color))) { name = "CubeMaterial" };
material.SetColor("_Color", new Color(1, 0.5f, 0));
cube.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
var boxCollider = cube.AddComponent<BoxCollider>();
// The box sits 0.25 above the cube's origin and is 1.5 tall, so it spans y from -0.5 to 1 in local
// space.
boxCollider.center = new Vector3(0, 0.25f, 0);
boxCollider.size = new Vector3(1, 1.5f, 1);

var sun = new GameObject("Sun");
sun.transform.parent = world.transform;
sun.transform.localPosition = new Vector3(0, 3, 0);
// Euler angles in degrees: 50 about x and -30 about y.
sun.transform.localRotation = Quaternion.Euler(50, -30, 0);
sun.AddComponent<Light>().type = LightType.Directional;

// Draco is off here; the four numbers are the position, normal, texture-coordinate and color
// quantization, in constructor order. No HEOExportSettings is passed, so Export receives null.
Print(await CHEOExporter.Export(world, new HEODracoSettings(false, 14, 10, 12, 8)), "");

static void Print(CHEOGameObject node, string indent)
{
    var components = node.GetHEOComponentList();
    Console.WriteLine($"{indent}{node.GetName()}  local position {node.GetTransform().Position}  components [{string.Join(", ", components.Select(c => c.GetType().Name))}]");
    foreach (var storage in components.Select(c => c.InternalDataStorage))
    {
        // Get returns default(T) for a missing key. The is-pattern therefore skips components
        // without a box, the ?? falls back to an empty array, and the lightmap line prints only
        // when LightMapEncoding was stored.
        if (storage.Get<CHEOBoxCollider>("HEOBoxCollider") is CHEOBoxCollider box)
            Console.WriteLine($"{indent}  HEOBoxCollider  center {box.Center}  size {box.Size}");
        foreach (var heoMaterial in storage.Get<CHEOMeshRenderer>("HEOMeshRenderer")?.Materials ?? new CHEOMaterial[0])
            Console.WriteLine($"{indent}  material {heoMaterial.Name}  {heoMaterial.GetShaderType()}  _Color {heoMaterial.ColorProperties["_Color"]}");
        if (storage.Get<object>("LightMapEncoding") != null)
            Console.WriteLine($"{indent}  lightmaps {storage.Get<int>("NumOfLightmap")}  directional light {storage.Get<bool>("UseDirectionlLight")}  encoding {storage.Get<LightMapEncodeType>("LightMapEncoding")}");
    }
    // Each level of depth adds two spaces of indent.
    foreach (var child in node.GetChildObjectList())
        Print(child, indent + "  ");
}
