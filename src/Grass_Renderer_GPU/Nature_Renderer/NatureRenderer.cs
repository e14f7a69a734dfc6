/*
 * Takes over detail rendering for the Terrain on the same GameObject. OnEnable copies the
 * serialized settings into a RenderSettings, stores the terrain's detailObjectDistance and sets it
 * to 0, optionally sharpens the detail textures through the shared GraphicsOptimizer, and builds a
 * Grid of cells over the terrain data, all at once unless streaming in play mode. In Update and
 * LateUpdate every camera gets a DetailRenderer, keyed by its instance ID, which collects the
 * built cells' detail layers within its cull distance and batches their position buffers through a
 * GpuBatcher. OnDisable, OnDestroy and Restart put the textures and distance back and dispose the
 * grid and renderers.
 */
using BrisaFen.Rendering.Nature;
using BrisaFen.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public partial class NatureRenderer : MonoBehaviour
    {
        private static int? _activeBuildTargetPropertyValue;

        /// <summary>
        /// Static, so PrintDebugInfo runs for the first component that is enabled and every later
        /// one skips it.
        /// </summary>
        private static bool _printedDebugInfo;

        /// <summary>
        /// Static and shared by every NatureRenderer; each component passes its own instance ID as
        /// owner, so one component's Restore never reverts textures another component changed.
        /// </summary>
        private static readonly GraphicsOptimizer _graphicsOptimizer = new GraphicsOptimizer();

        #region Fields

        /// <summary>
        /// When false, DispatchComputeShaders returns at once and no camera is batched, while
        /// streaming still runs in Update.
        /// </summary>
        [SerializeField]
        private bool _draw;

        [SerializeField]
        private float _renderProcessorLimit;

        /// <summary>
        /// Streaming is used only when this is set and the application is playing; otherwise
        /// OnEnable builds every cell at once.
        /// </summary>
        [SerializeField]
        private bool _stream;

        [SerializeField]
        private bool _streamPrioritizeView;

        /// <summary>
        /// The serialized value is stored as set in the inspector; only the StreamProcessorLimit
        /// setter clamps it.
        /// </summary>
        [SerializeField]
        private float _streamProcessorLimit;

        [SerializeField] 
        private float _streamInDistance;

        [SerializeField]
        private float _streamOutDistance;

        /// <summary>
        /// Copied into RenderSettings.DetailRenderingDistance in OnEnable, which also becomes each
        /// new DetailRenderer's cull distance, so a later change through DetailDistance takes
        /// effect only after Restart.
        /// </summary>
        [SerializeField]
        private float _detailDistance;

        [SerializeField]
        private float _reduceDensityAmount;

        [SerializeField]
        private float _ditherScale;

        /// <summary>
        /// When set, DetailRenderer passes ShadowDistance to the batcher as the split distance;
        /// when clear, the split is disabled.
        /// </summary>
        [SerializeField]
        private bool _splitShadows;

        [SerializeField]
        private bool _proceduralInstancing;

        /// <summary>
        /// Not serialized: OnEnable computes it from the terrain data each time.
        /// </summary>
        [NonSerialized]
        private float _cellSize;

        [SerializeField]
        private bool _drawCells;

        [SerializeField]
        private float _shadowDistance;

        /// <summary>
        /// Read only in OnEnable, so switching it later changes the textures only after Restart.
        /// </summary>
        [SerializeField]
        private bool _boostRenderingQuality;

        [SerializeField]
        private bool _overrideRenderQueue;

        [SerializeField]
        private bool _specularHighlights;

        [SerializeField]
        private bool _translucency;

        [SerializeField]
        private bool _renderReflectionProbes;

        [SerializeField]
        private bool _autoRefreshTerrainAtRuntime;

        [SerializeField]
        private Material _defaultGrassMaterial;

        /// <summary>
        /// Set at the end of OnEnable only once a Terrain was found; while false, Update and Start
        /// call OnEnable again and LateUpdate does nothing.
        /// </summary>
        [NonSerialized]
        private bool _isInitialized;

        [NonSerialized, HideInInspector]
        private bool _isRendered;

        [NonSerialized, HideInInspector]
        private int _delayedRefreshInterval;

        [NonSerialized, HideInInspector]
        private int _delayedRefreshCounter;
        #endregion
        #region Private Variables

        /// <summary>
        /// Built from the Terrain in OnEnable and handed to the Grid as its source of detail data.
        /// </summary>
        [NonSerialized]
        private ITerrainData _terrainDataSource;

        [NonSerialized]
        private RenderSettings _renderSettings;

        [NonSerialized]
        private RenderDiagnostics _temporaryCameraList;

        [NonSerialized]
        private Terrain _terrain;

        [NonSerialized]
        private Grid _grid;

        /// <summary>
        /// One DetailRenderer per camera, keyed by the camera's instance ID; entries are created
        /// lazily in DispatchComputeShaders and removed in DisposeUnusedCameras once the camera is
        /// no longer in Camera.allCameras.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, DetailRenderer> _detailRenderers = new Dictionary<int, DetailRenderer>();

        /// <summary>
        /// The terrain's own detailObjectDistance while this renderer has taken over from Unity's detail renderer
        /// </summary>
        [NonSerialized]
        private float? _unityDetailObjectDistance;

        #endregion
        #region Properties
        /// <summary>
        /// Returns true if the Nature Renderer is initialized.
        /// </summary>
        public bool IsInitialized { get { return _isInitialized; } }

        public bool Draw
        {
            get { return _draw; }
            set { _draw = value; }
        }

        public float DetailDistance
        {
            get { return _detailDistance; }
            set { _detailDistance = value; }
        }

        public Material DefaultGrassMaterial
        {
            get { return _defaultGrassMaterial; }
            set { _defaultGrassMaterial = value; }
        }

        /// <summary>
        /// Write-only alias: setting it sets DefaultGrassMaterial.
        /// </summary>
        public Material BillboardGrassMaterial { set => DefaultGrassMaterial = value; }

        public float ReduceDensityAmount
        {
            get { return _reduceDensityAmount; }
            set { _reduceDensityAmount = value; }
        }

        public float ShadowDistance
        {
            get { return _shadowDistance; }
            set { _shadowDistance = value; }
        }

        /// <summary>
        /// Amount of processor left that is allowed to be used for streaming
        /// </summary>
        public float StreamProcessorLimit
        {
            get { return _streamProcessorLimit; }
            // Clamps to the range 0 to 1, so 1.5 is stored as 1 and -0.2 as 0.
            set { _streamProcessorLimit = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// Cells become visible within this distance
        /// </summary>
        public float StreamInDistance
        {
            get { return _streamInDistance; }
            set { _streamInDistance = value; }
        }

        /// <summary>
        /// Cells become hidden outside this distance
        /// </summary>
        public float StreamOutDistance
        {
            get { return _streamOutDistance; }
            set { _streamOutDistance = value; }
        }

        public bool StreamPrioritizeView
        {
            get { return _streamPrioritizeView; }
            set { _streamPrioritizeView = value; }
        }

        public bool FloatingOrigin { get; set; }

        public bool OverrideRenderQueue
        {
            get { return _overrideRenderQueue; }
            set { _overrideRenderQueue = value; }
        }

        internal bool DrawCells
        {
            get { return _drawCells; }
        }
        #endregion

        /// <summary>
        /// Reports 1 when streaming is off, since OnEnable then builds every cell at once, and 0
        /// whenever streaming is on.
        /// </summary>
        public float GetVisibleCellBuildProgress()
        {
            if (!GetStreamingEnabled())
                return 1f;
            return 0f;
        }
        
        /// <summary>
        /// Call Restart to restart the Nature Renderer with its source terrain.
        /// </summary>
        public void Restart()
        {
            // Order matters: OnDisable restores the textures and the terrain's detail distance
            // before disposing, so OnEnable then stores the terrain's real distance rather than
            // the 0 it had set. The Dispose call after it finds the grid null and the dictionary
            // empty, so it frees nothing more.
            OnDisable();
            Dispose();
            OnEnable();
        }

        #region Private methods

        private void OnEnable()
        {
            if (!_printedDebugInfo) PrintDebugInfo();

            _terrain = GetComponent<Terrain>();
            // Without a Terrain on this GameObject the component stays uninitialized and Update
            // tries again next frame.
            if (_terrain == null) return;

            var terrainData = _terrain.terrainData;
            _terrainDataSource = new TerrainData(_terrain);
            _renderSettings = new RenderSettings
            {
                DetailRenderingDistance = _detailDistance,
                ReduceDensityAmount = _reduceDensityAmount,
                SplitShadows = _splitShadows,
                ShadowDistance = _shadowDistance
            };

            // Storing the distance before setting it to 0 lets RestoreUnityRenderer give the
            // terrain its own detail drawing back; setting 0 first would store 0.
            _unityDetailObjectDistance = _terrain.detailObjectDistance;
            _terrain.detailObjectDistance = 0;

            // Uses this component's instance ID as owner, so Restore reverts only textures this
            // component changed.
            if (_boostRenderingQuality) _graphicsOptimizer.Optimize(terrainData.detailPrototypes, GetInstanceID());

            // A cell spans one detail patch in world units: with 8 texels per patch, a
            // 1000-unit-wide terrain and a detail resolution of 1024, the size is 8 * 1000 / 1024
            // = 7.8125.
            _cellSize = terrainData.detailResolutionPerPatch * terrainData.size.x / terrainData.detailResolution;
            _grid = new Grid(_terrainDataSource, _cellSize);
            // Outside streaming, every cell is built here; with streaming, Stream builds cells
            // around the cameras later.
            if (!GetStreamingEnabled()) _grid.BuildAll();

            _isInitialized = true;
        }

        private void OnDisable()
        {
            // Restores before disposing; RestoreTextures and RestoreUnityRenderer each return
            // early when there is nothing stored, so OnDisable followed by OnDestroy is harmless.
            RestoreTextures();
            RestoreUnityRenderer();
            Dispose();
            _isInitialized = false;
        }

        private void Dispose()
        {
            // The null check covers Dispose running before OnEnable found a terrain, or a second
            // time after the grid was already released.
            _grid?.Dispose();
            _grid = null;

            foreach (var detailRenderer in _detailRenderers.Values) detailRenderer.Dispose();
            _detailRenderers.Clear();
        }

        private void RestoreTextures()
        {
            // Needs the terrain to reach its prototypes; if OnEnable never found one, this
            // component stored no texture settings.
            if (_terrain != null) _graphicsOptimizer.Restore(_terrain.terrainData.detailPrototypes, GetInstanceID());
        }

        private void RestoreUnityRenderer()
        {
            // Returns when no distance was stored or it was already restored, so a second call
            // does not overwrite the terrain's distance again.
            if (!_unityDetailObjectDistance.HasValue) return;

            _terrain.detailObjectDistance = _unityDetailObjectDistance.Value;
            _unityDetailObjectDistance = null;
        }

        private void PrintDebugInfo()
        {
            // Set first, so the log is written once even though it is built only outside the
            // editor.
            _printedDebugInfo = true;

            // Build message
            if (!Application.isEditor)
            {
                // Looked up by reflection and printed as Unknown when SystemInfo has no such
                // property.
                var maxComputeBufferInputsComputeProperty = typeof(SystemInfo).GetProperty("maxComputeBufferInputsCompute", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                var message = new StringBuilder();
                message.AppendLine("Starting Nature Renderer...");
                message.AppendLine();

                message.AppendLine("Hardware Info");
                message.AppendLine("---");
                message.AppendLine("Graphics Device Name: " + SystemInfo.graphicsDeviceName);
                message.AppendLine("Graphics Device Type: " + SystemInfo.graphicsDeviceType);
                message.AppendLine("Graphics Device Vendor: " + SystemInfo.graphicsDeviceVendor);
                message.AppendLine("Graphics Device Vendor ID: " + SystemInfo.graphicsDeviceVendorID);
                message.AppendLine("Graphics Device Version: " + SystemInfo.graphicsDeviceVersion);
                message.AppendLine("Graphics Memory: " + SystemInfo.graphicsMemorySize);
                message.AppendLine("Graphics MultiThreaded: " + SystemInfo.graphicsMultiThreaded);
                message.AppendLine("Graphics Shader Level: " + SystemInfo.graphicsShaderLevel);
                message.AppendLine("Max Compute Buffer Inputs: " + (maxComputeBufferInputsComputeProperty != null ? ((int) maxComputeBufferInputsComputeProperty.GetValue(null)).ToString() : "Unknown"));
                message.AppendLine("Processor Count: " + SystemInfo.processorCount);
                message.AppendLine("Supports Compute Shaders: " + SystemInfo.supportsComputeShaders);
                message.AppendLine("Supports Instancing: " + SystemInfo.supportsInstancing);
                message.AppendLine("Memory: " + SystemInfo.systemMemorySize);
                
                Debug.Log(message);
            }
        }

        private void Start()
        {
            // Covers the case where OnEnable ran before a Terrain was available.
            if (!_isInitialized) OnEnable();
        }

        private void OnDestroy()
        {
            RestoreTextures();
            RestoreUnityRenderer();
            Dispose();
        }

        private void Update()
        {
            // Retries initialization each frame until a Terrain is found; the second check stops
            // the frame if it still failed.
            if (!_isInitialized) OnEnable();
            if (!_isInitialized) return;

            if (GetStreamingEnabled()) Stream();

            // Runs here and again in LateUpdate, so each camera is batched twice per frame, the
            // second time with positions after all Update calls.
            DispatchComputeShaders();
        }

        private void LateUpdate()
        {
            if (!_isInitialized) return;

            // Unused cameras are released before dispatching, so a renderer is never batched for a
            // camera that is gone.
            DisposeUnusedCameras();
            DispatchComputeShaders();
        }

        private void Stream()
        {
            // Passes the positions of all enabled cameras with the stream-in and stream-out
            // distances to the grid.
            _grid.Stream(Array.ConvertAll(Camera.allCameras, camera => camera.transform.position), _streamInDistance, _streamOutDistance);
        }

        private void DispatchComputeShaders()
        {
            if (!_draw) return;

            foreach (var camera in Camera.allCameras)
            {
                // A camera seen for the first time gets a renderer whose cull distance is taken
                // from the current settings and fixed from then on.
                if (!_detailRenderers.TryGetValue(camera.GetInstanceID(), out var detailRenderer))
                {
                    detailRenderer = new DetailRenderer(camera.GetInstanceID(), _renderSettings.DetailRenderingDistance);
                    _detailRenderers.Add(camera.GetInstanceID(), detailRenderer);
                }

                detailRenderer.Render(camera, _grid, _renderSettings);
            }
        }

        private void DisposeUnusedCameras()
        {
            var cameras = Camera.allCameras;
            // Iterates over a copy of the keys, since removing from the dictionary while
            // enumerating it would throw.
            foreach (var cameraId in new List<int>(_detailRenderers.Keys))
            {
                // Linear search over the cameras for each renderer, so the cost grows with
                // renderers times cameras.
                if (Array.Exists(cameras, camera => camera.GetInstanceID() == cameraId)) continue;

                _detailRenderers[cameraId].Dispose();
                _detailRenderers.Remove(cameraId);
            }
        }

        private bool GetStreamingEnabled()
        {
            // In edit mode the component still runs, but streaming is off and every cell is built
            // in OnEnable.
            return _stream && Application.isPlaying;
        }

        #endregion
    }

    /// <summary>
    /// Temporarily increases mip map bias and anisotropy of terrain detail textures
    /// </summary>
    public partial class GraphicsOptimizer : IEnumerable<KeyValuePair<int, GraphicsOptimizer.TextureSettings>>
    {
        /// <summary>
        /// A lower bound: Optimize raises anisoLevel to at least 2 and keeps higher values.
        /// </summary>
        private const int _anisoLevel = 2;
        
        /// <summary>
        /// A negative bias makes sampling pick sharper mip levels; it replaces the texture's bias
        /// rather than adding to it.
        /// </summary>
        private const float _mipMapBias = -0.25f;

        /// <summary>
        /// Keyed by texture instance ID, holding the settings the texture had before Optimize
        /// changed them.
        /// </summary>
        private Dictionary<int, TextureSettings> _storedTextureSettings;

        public struct TextureSettings
        {
            public int Owner;
            public int AnisoLevel;
            public float MipMapBias;
        }
        
        public GraphicsOptimizer()
        {
            _storedTextureSettings = new Dictionary<int, TextureSettings>();
        }

        /// <summary>
        /// Raises the anisotropy and mip map bias of the prototypes' textures, storing their settings for the owner
        /// </summary>
        public void Optimize(DetailPrototype[] prototypes, int owner)
        {
            foreach (var prototype in prototypes)
            {
                var texture = prototype.prototypeTexture;
                // Skips textures already stored by this or another owner, so the stored settings
                // stay the first, unchanged ones and a second Optimize does not store already
                // raised values.
                if (texture == null || _storedTextureSettings.ContainsKey(texture.GetInstanceID())) continue;

                _storedTextureSettings.Add(texture.GetInstanceID(), new TextureSettings { Owner = owner, AnisoLevel = texture.anisoLevel, MipMapBias = texture.mipMapBias });
                // For example an anisoLevel of 1 becomes 2, while 4 stays 4.
                texture.anisoLevel = Mathf.Max(texture.anisoLevel, _anisoLevel);
                texture.mipMapBias = _mipMapBias;
            }
        }

        /// <summary>
        /// Puts back the settings of the prototypes' textures that were stored for the owner
        /// </summary>
        public void Restore(DetailPrototype[] prototypes, int owner)
        {
            foreach (var prototype in prototypes)
            {
                var texture = prototype.prototypeTexture;
                // Skips textures not stored, or stored by another owner, leaving their settings
                // for that owner to restore.
                if (texture == null || !_storedTextureSettings.TryGetValue(texture.GetInstanceID(), out var settings) || settings.Owner != owner) continue;

                texture.anisoLevel = settings.AnisoLevel;
                texture.mipMapBias = settings.MipMapBias;
                // Removing the entry lets a later Optimize store the texture's settings again.
                _storedTextureSettings.Remove(texture.GetInstanceID());
            }
        }

        public IEnumerator<KeyValuePair<int, TextureSettings>> GetEnumerator()
        {
            // Enumerates the stored entries; changing the dictionary during enumeration makes the
            // enumerator throw.
            return _storedTextureSettings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    
    public sealed class PlacementProvider
    {
        public PlacementProvider()
        {
        }
    }
    
    /// <summary>
    /// Cache for generated rng values
    /// </summary>
    public class RandomCache
    {
        private static int _randomNumberCount;
        
        public RandomCache()
        {
        }
    }
    
    /// <summary>
    /// Provides random hash values for rng
    /// </summary>
    public struct RandomHash
    {
        /// <summary>
        /// Sixty-four primes between 1009 and 7673; the constructor picks one by seed.
        /// </summary>
        private static int[] _primeNumbers =
        {
            1009, 1117, 1223, 1327, 1433, 1549, 1657, 1759, 1867, 1973, 2081, 2179, 2287, 2393, 2503, 2609,
            2711, 2819, 2927, 3037, 3137, 3251, 3359, 3463, 3571, 3673, 3779, 3881, 3989, 4091, 4201, 4327,
            4421, 4523, 4637, 4733, 4831, 4933, 5039, 5147, 5261, 5381, 5471, 5573, 5683, 5783, 5881, 5981,
            6089, 6197, 6299, 6397, 6521, 6619, 6733, 6833, 6947, 7043, 7151, 7253, 7351, 7459, 7561, 7673
        };

        public int Value;

        public RandomHash(int seed)
        {
            // The index is Mathf.Abs(seed) modulo 63, so it lies between 0 and 62. For seed 100 or
            // -100 the index is 37 and Value is 4933; Cell takes Value % 1000 * 0.001, giving an
            // offset of 0.933 inside a texel.
            Value = _primeNumbers[Mathf.Abs(seed) % (_primeNumbers.Length - 1)];
        }
    }
    
    public class CpuCuller
    {
        private float _distanceToCamera;
        private float _closestPoint;
        private float _furthestPoint;
        public bool IsCached { get; private set; }
    }
    
    public partial class CpuStream
    {
        private readonly double _value;
        
        private readonly Func<RenderThread.ThreadInfo, RenderThreadSyncer, bool> _rendererFactory;
        
        private bool _splitCellsAtCullDistance;
        
        private bool _isDisposed;

        private struct AddedDetailLayer
        {
            public int TileX;
            public int TileZ;
        }
        
        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;

            // Runs once, since the flag above makes later calls return early.
            RemoveBuffersFromRenderers();
        }

        /// <summary>
        /// Removes this stream's buffers from the renderers: it adds none, so there is none to remove
        /// </summary>
        private void RemoveBuffersFromRenderers()
        {
        }
    }
    
    public partial class DetailRenderer : IDisposable
    {
        private const float _movementThreshold = 64;
        
        internal readonly int CameraId;
        
        public readonly Func<RenderThread.ThreadInfo, RenderThreadSyncer, bool> RendererFactory;

        private float _cullDistance;

        private double _cpuCuller;
        
        private bool _isDisposed;

        private object _cellRenderDataLock;
        
        private int _cellRenderDataLockOwner;

        private uint _frameCounter;

        private int _culledCellInstances;        
        
        private int _outOfRangeInstances;

        private int _builtCells;

        private bool _isStarted;
        
        private readonly bool _enableThreads;

        /// <summary>
        /// Indicates whether visible cells have changes in comparison to the last frame
        /// </summary>
        public bool VisibleCellsChanged { get; private set; }

        public int ThreadCount { get; private set; }

        internal class LockIDs
        {
            public const int Refresh = 1;
            public const int CellBuilt = 2;
            public const int CreateRenderData = 3;
            public const int CullCells = 4;
            public const int CopyBuffers = 5;
            public const int RemoveBuffers = 6;
        }
        
        internal struct CellRenderData
        {
            public bool Dirty;
            public bool LodChanged;
            public bool Culled;
            public bool Rendered;
            public Dictionary<ulong, ComputeBuffer> WorldBounds;
        }

        private readonly GpuBatcher<Vector3> _batcher;

        /// <summary>
        /// The stride of 12 bytes matches a Vector3 of three 4-byte floats, the same stride
        /// DetailLayer gives its InstanceBuffer, as the batcher's AddInstances requires.
        /// </summary>
        public DetailRenderer(int cameraId, float cullDistance)
        {
            CameraId = cameraId;
            _cullDistance = cullDistance;
            _batcher = new GpuBatcher<Vector3>(12);
        }

        /// <summary>
        /// Batches the layers of the built cells that lie within the cull distance of the camera
        /// </summary>
        public void Render(Camera camera, Grid grid, RenderSettings renderSettings)
        {
            var cameraPosition = camera.transform.position;
            var layers = new List<DetailLayer>();
            var capacity = 0;
            // Holds each cell's DetailLayersLock while reading its layers, so Cell.Dispose, which
            // takes the same lock, cannot dispose them mid-collection.
            foreach (var cell in grid.BuiltCells)
                lock (cell.DetailLayersLock)
                    foreach (var layer in cell.DetailLayers)
                    {
                        // Compares squared distances to avoid a square root; SqrDistance is 0 when
                        // the camera is inside the bounds. With a cull distance of 80 the limit is
                        // 6400, so a layer whose bounds are 90 away gives 8100 and is skipped.
                        if (layer.WorldBounds.SqrDistance(cameraPosition) > _cullDistance * _cullDistance) continue;
                        layers.Add(layer);
                        // The sum of all collected instance counts sizes the batcher's result
                        // buffers to hold every instance.
                        capacity += layer.InstanceCount;
                    }

            // The layer count becomes the batcher's group count, clamped to 32 inside BeginBatch.
            // A null cull distance makes the batcher use the settings' DetailRenderingDistance.
            // With no layers in range nothing is added, so EndBatch dispatches nothing and only
            // executes the empty command buffer.
            _batcher.BeginBatch(layers.Count, capacity, camera, renderSettings, renderSettings.SplitShadows ? renderSettings.ShadowDistance : (float?) null, null);
            foreach (var layer in layers) _batcher.AddInstances(layer.InstanceBuffer, layer.InstanceCount);
            // Must follow every AddInstances call; it dispatches the last partly filled group and
            // executes the command buffer at once.
            _batcher.EndBatch();
        }

        public void Dispose()
        {
            // A second call returns early, so the batcher's buffers are released only once.
            if (_isDisposed) return;
            _isDisposed = true;

            _batcher.Dispose();
        }

        private void BeginProfilerSample(string name)
        {
        }

        private void EndProfilerSample()
        {
        }
    }

    public class RenderDiagnostics
    {
    }
    
    public class RenderThread
    {
        private static object _sharedLock;
        
        private bool _visibleCellsChanged;
        
        private bool _doNextLoop;
        
        public bool DoNextLoop
        {
            get { return _doNextLoop; }
            set { _doNextLoop = value; }
        }

        public class ThreadInfo
        {
            public int ThreadNumber;
            public int ThreadCount;
            public int LoopIndex;
        }
    }
    
    public class RenderThreadSyncer
    {
        private readonly object _lock = new object();
        
        private int[] _parallelIndices;

        public object Lock { get { return _lock; } }
        
        public void PulseAll()
        {
            // Monitor.PulseAll wakes every thread waiting on _lock and throws unless the caller
            // holds that monitor, so the call is made inside the using scope built on the same
            // object.
            using (new Lock(_lock))
                System.Threading.Monitor.PulseAll(_lock);
        }
    }
    
    public class RendererFactory
    {
        private readonly bool _platformSupportsComputeShaders;
        
        private readonly object _lockObject;
        
        private readonly RenderSettings _renderSettings;

        public bool EnableComputeShaders { get; set; }
    }
}
