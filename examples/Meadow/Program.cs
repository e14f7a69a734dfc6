// Plays Unity's part for the Nature Renderer on the stand-in engine: builds a terrain with painted grass and a
// camera, sends the messages that Unity sends, and prints what came back.
using System;
using UnityEngine;
using NatureRenderer = BrisaFen.Rendering.Nature.NatureRenderer;

namespace Meadow
{
    /// <summary>
    /// Main builds a terrain with one painted grass patch and a camera, then drives the renderer's
    /// lifecycle by hand. It restarts the renderer, sends Start, runs three frames near the grass
    /// and one frame with the camera far away, and finally destroys both objects. The terrain and
    /// texture settings are printed while rendering and again after destruction. RunFrame counts
    /// only the instances dispatched by LateUpdate.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var grass = new Texture2D(1, 1);
            var terrainData = new TerrainData { size = new Vector3(64, 10, 64) };
            terrainData.SetDetailResolution(32, 8);
            terrainData.detailPrototypes = new[] { new DetailPrototype { prototypeTexture = grass } };
            // The 2×2 block writes densities 2, 1, 0 and 3 at texels 4–5 of layer 0. At a
            // resolution of 32 over 64 units each texel is 2 units wide, so the patch spans world
            // x and z 8 to 12, around the camera at (10, 2, 10).
            terrainData.SetDetailLayer(4, 4, 0, new[,] { { 2, 1 }, { 0, 3 } });

            var terrainObject = new GameObject("Terrain");
            var terrain = terrainObject.AddComponent<Terrain>();
            terrain.terrainData = terrainData;

            var cameraObject = new GameObject("Camera");
            cameraObject.AddComponent<Camera>().transform.position = new Vector3(10, 2, 10);

            var natureRenderer = terrainObject.AddComponent<NatureRenderer>();
            natureRenderer.Draw = true;
            natureRenderer.DetailDistance = 50;
            // Fills the serialized field _boostRenderingQuality from JSON, as Unity fills fields
            // from saved data.
            JsonUtility.FromJsonOverwrite("{\"_boostRenderingQuality\": true}", natureRenderer);
            natureRenderer.Restart();
            natureRenderer.SendMessage("Start");

            var near = 0;
            // Only the third frame's count is kept.
            for (var frame = 0; frame < 3; frame++) near = RunFrame(natureRenderer);
            Console.WriteLine($"While rendering: detailObjectDistance {terrain.detailObjectDistance}, grass anisoLevel {grass.anisoLevel}, mipMapBias {grass.mipMapBias}");
            Console.WriteLine($"Camera near the grass: the GPU was given {near} instances");

            // The camera is now about 266 units from the painted patch (188 on both x and z), well
            // past DetailDistance 50.
            cameraObject.transform.position = new Vector3(200, 2, 200);
            Console.WriteLine($"Camera beyond the detail distance: the GPU was given {RunFrame(natureRenderer)} instances");

            UnityEngine.Object.DestroyImmediate(terrainObject);
            UnityEngine.Object.DestroyImmediate(cameraObject);
            // OnDisable and OnDestroy have now run, so these values can be compared with the line
            // printed while rendering.
            Console.WriteLine($"Destroyed: detailObjectDistance {terrain.detailObjectDistance}, grass anisoLevel {grass.anisoLevel}, mipMapBias {grass.mipMapBias}");
        }

        /// <summary>
        /// Sends Update and LateUpdate, and returns how many instances LateUpdate gave the GPU to batch.
        /// </summary>
        private static int RunFrame(NatureRenderer natureRenderer)
        {
            var shader = Resources.Load<ComputeShader>("Nature Renderer");
            natureRenderer.SendMessage("Update");
            // Clearing after Update drops any dispatches made in Update, so only LateUpdate's
            // dispatches are counted.
            shader.Dispatches.Clear();
            natureRenderer.SendMessage("LateUpdate");

            var instances = 0;
            // Each dispatch record adds its _CountN int for every _InstancesN buffer bound in
            // slots 1 to 32. For example, a bound _Instances1 with _Count1 = 6 adds 6.
            foreach (var dispatch in shader.Dispatches)
                for (var slot = 1; slot <= 32; slot++)
                    if (dispatch.Buffers.ContainsKey(Shader.PropertyToID("_Instances" + slot))) instances += dispatch.Ints[Shader.PropertyToID("_Count" + slot)];
            return instances;
        }
    }
}
