/*
 * Builds a small painted terrain with a camera and a NatureRenderer on it, runs frames by sending
 * the Unity messages by name, and counts the instances that each Update dispatches to the compute
 * shader. The checks cover full builds, edit mode, disable and enable, streaming, changing the
 * detail distance, and the terrain and texture settings that are changed while running and put
 * back on destroy. Tests run one at a time because they share the static Application.isPlaying and
 * the loaded shader's dispatch record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaFen.Rendering.Nature;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grass_Renderer_GPU.Tests
{
    public class NatureRendererTests : IDisposable
    {
        private readonly Texture2D _grass = new Texture2D(1, 1);
        private readonly GameObject _terrainObject = new GameObject("Terrain");
        private readonly GameObject _cameraObject = new GameObject("Camera");
        private readonly Terrain _terrain;
        private readonly NatureRenderer _renderer;

        /// <summary>
        /// A 64 x 64 terrain of 2 x 2 texels in 16 x 16 cells: 3 instances in texel (1, 1) and 2 in texel (30, 30);
        /// the camera stands in texel (1, 1).
        /// </summary>
        public NatureRendererTests()
        {
            // A size of 64 over a resolution of 32 makes each texel 2 world units wide, so texel
            // (30, 30) spans 60 to 62 on x and z.
            var terrainData = new UnityEngine.TerrainData { size = new Vector3(64, 10, 64) };
            terrainData.SetDetailResolution(32, 8);
            terrainData.detailPrototypes = new[] { new DetailPrototype { prototypeTexture = _grass } };
            terrainData.SetDetailLayer(1, 1, 0, new[,] { { 3 } });
            terrainData.SetDetailLayer(30, 30, 0, new[,] { { 2 } });
            _terrain = _terrainObject.AddComponent<Terrain>();
            _terrain.terrainData = terrainData;
            // At (3, 1, 3) the camera is about 80 units from texel (30, 30), inside the detail
            // distance of 200 set below.
            _cameraObject.AddComponent<Camera>().transform.position = new Vector3(3, 1, 3);

            _renderer = _terrainObject.AddComponent<NatureRenderer>();
            _renderer.Draw = true;
            _renderer.DetailDistance = 200;
        }

        public void Dispose()
        {
            // Puts back the play flag that the edit mode test clears, so that the next test runs
            // in play mode.
            Application.isPlaying = true;
            UnityEngine.Object.DestroyImmediate(_terrainObject);
            UnityEngine.Object.DestroyImmediate(_cameraObject);
        }

        [Fact]
        public void GivesTheGpuThePaintedInstancesNearTheCameraAndRestoresTheTerrainWhenDestroyed()
        {
            // Sets a private field, which is allowed only because JsonUtility here writes fields
            // marked SerializeField or public.
            JsonUtility.FromJsonOverwrite("{\"_boostRenderingQuality\": true}", _renderer);
            _renderer.Restart();
            _renderer.SendMessage("Start");
            RunFrame();

            // Only the second frame's output is read; the first frame, right after Start, is
            // thrown away.
            var positions = RunFrame().SelectMany(given => Read(given.Buffer, given.Count)).ToList();
            Assert.Equal(5, positions.Count);
            // Dividing by the 2-unit texel width gives the texel index: x = 3.4 gives (int)1.7 =
            // 1.
            Assert.Equal(3, positions.Count(position => (int) (position.x / 2) == 1 && (int) (position.z / 2) == 1));
            Assert.Equal(2, positions.Count(position => (int) (position.x / 2) == 30 && (int) (position.z / 2) == 30));
            // While running, the terrain's detail distance drops to 0 and the grass texture gets
            // anisoLevel 2 and mipMapBias -0.25; these are changed from the defaults 80, 1 and 0.
            Assert.Equal((0f, 2, -0.25f), (_terrain.detailObjectDistance, _grass.anisoLevel, _grass.mipMapBias));

            _cameraObject.transform.position = new Vector3(1000, 1, 1000);
            // At (1000, 1, 1000) every texel is far beyond the 200 detail distance, so no slot
            // gets a nonzero count.
            Assert.Empty(RunFrame());

            UnityEngine.Object.DestroyImmediate(_terrainObject);
            // Destroying the object puts back the defaults from before the renderer changed them.
            Assert.Equal((80f, 1, 0f), (_terrain.detailObjectDistance, _grass.anisoLevel, _grass.mipMapBias));
        }

        [Fact]
        public void BuildsEveryCellInEditMode()
        {
            Application.isPlaying = false;
            _renderer.Restart();

            // With play mode off, all 5 instances are dispatched on the first frame, with no Start
            // message sent.
            Assert.Equal(5, RunFrame().Sum(given => given.Count));
        }

        [Fact]
        public void ReleasesTheCellsWhenDisabledAndBuildsThemAgainWhenEnabled()
        {
            _renderer.Restart();
            var given = RunFrame();

            _renderer.SendMessage("OnDisable");
            // Disabling must release every buffer given out on the frame before.
            Assert.All(given, g => Assert.False(g.Buffer.IsValid()));

            _renderer.SendMessage("OnEnable");
            Assert.Equal(5, RunFrame().Sum(g => g.Count));
        }

        [Fact]
        public void StreamsInTheCellsNearTheCameraAndReleasesThemWhenTheCameraHasGone()
        {
            JsonUtility.FromJsonOverwrite("{\"_stream\": true}", _renderer);
            // Only the cell holding texel (1, 1) lies within 10 units of the camera, so the first
            // frame dispatches 3 instances.
            _renderer.StreamInDistance = 10;
            _renderer.StreamOutDistance = 20;
            _renderer.Restart();

            var given = RunFrame();
            Assert.Equal(3, given.Sum(g => g.Count));

            // The move to (40, 40) puts the camera about 52 units from texel (1, 1), past the
            // stream-out distance of 20, so the one streamed buffer must be released.
            _cameraObject.transform.position = new Vector3(40, 1, 40);
            RunFrame();
            Assert.False(given.Single().Buffer.IsValid());
        }

        [Fact]
        public void RestartAppliesAChangedDetailDistance()
        {
            _renderer.Restart();
            Assert.Equal(5, RunFrame().Sum(given => given.Count));

            // At 20 units only the near texel's 3 instances stay; texel (30, 30) at about 80 units
            // falls out after Restart.
            _renderer.DetailDistance = 20;
            _renderer.Restart();
            Assert.Equal(3, RunFrame().Sum(given => given.Count));
        }

        /// <summary>
        /// Sends a frame's Update and LateUpdate, and returns the buffers and counts that Update gave the GPU.
        /// </summary>
        private List<(ComputeBuffer Buffer, int Count)> RunFrame()
        {
            // Clearing the record first means only dispatches from this frame's Update are
            // counted.
            var shader = Resources.Load<ComputeShader>("Nature Renderer");
            shader.Dispatches.Clear();
            _renderer.SendMessage("Update");

            var given = new List<(ComputeBuffer, int)>();
            // Slots up to 32 are scanned, and a slot with count 0, such as the fourth slot in a
            // three-buffer batch, is skipped.
            foreach (var dispatch in shader.Dispatches)
                for (var slot = 1; slot <= 32; slot++)
                    if (dispatch.Buffers.TryGetValue(Shader.PropertyToID("_Instances" + slot), out var buffer) && dispatch.Ints[Shader.PropertyToID("_Count" + slot)] > 0)
                        given.Add((buffer, dispatch.Ints[Shader.PropertyToID("_Count" + slot)]));

            // LateUpdate is sent only after the dispatches are read, so the buffers gathered are
            // those Update left in place.
            _renderer.SendMessage("LateUpdate");
            return given;
        }

        private static Vector3[] Read(ComputeBuffer buffer, int count)
        {
            // GetData fills the whole array, so sizing it to the slot's count reads exactly that
            // many positions.
            var positions = new Vector3[count];
            buffer.GetData(positions);
            return positions;
        }
    }
}
