// Stand-in for XNA Game Studio 3.1's renderer (Microsoft.Xna.Framework.Graphics; Color is in XnaMath.cs).
// It draws nothing: it accepts the game's calls and keeps the values set. SpriteBatch.DrawString adds
// its text to StandIn.FrameText, which the game loop prints.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Each resource keeps the device it was built with, and the device owns its render state, four
    /// vertex streams and a depth buffer. Effects hand out techniques and parameters for any name,
    /// creating them on first lookup, so the game's draw path runs with no compiled effect behind
    /// it. No call order is checked: Begin and End on SpriteBatch, effects and passes may be
    /// skipped or left unpaired, whereas XNA's SpriteBatch throws when it draws outside Begin and
    /// End.
    /// </summary>
    public enum Blend { Zero = 1, One = 2, SourceColor = 3, SourceAlpha = 5, InverseSourceAlpha = 6 }
    public enum CullMode { None = 1, CullCounterClockwiseFace = 3 }
    public enum PrimitiveType { TriangleList = 4, TriangleStrip = 5 }
    public enum VertexElementFormat { Single = 0, Vector2 = 1, Vector3 = 2, Vector4 = 3, Color = 4 }
    public enum VertexElementMethod { Default = 0 }
    public enum VertexElementUsage { Position = 0, TextureCoordinate = 5, Color = 10 }
    public enum SurfaceFormat { Color = 1 }
    public enum DepthFormat { Depth24Stencil8Single = 3 }
    public enum MultiSampleType { None = 0, TwoSamples = 2, FourSamples = 4 }
    public enum SpriteBlendMode { None = 0, AlphaBlend = 1, Additive = 2 }
    public enum SpriteSortMode { Deferred = 0 }
    public enum SaveStateMode { None = 0 }
    public enum SpriteEffects { None = 0 }
    public enum DeviceType { Hardware = 1 }
    // Named by the game only in using aliases.
    public enum StencilOperation { }
    public enum CompareFunction { }

    public abstract class GraphicsResource : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; internal set; }
        public void Dispose() { }
    }

    public class DisplayMode
    {
        public SurfaceFormat Format { get; internal set; }
    }

    public class GraphicsAdapter
    {
        static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();
        public static GraphicsAdapter DefaultAdapter { get { return defaultAdapter; } }

        public DisplayMode CurrentDisplayMode { get; private set; }

        GraphicsAdapter() { CurrentDisplayMode = new DisplayMode { Format = SurfaceFormat.Color }; }

        // No device: no multisampling is offered, so the caller keeps its default.
        public bool CheckDeviceMultiSampleType(DeviceType deviceType, SurfaceFormat surfaceFormat, bool isFullScreen,
            MultiSampleType sampleType, out int qualityLevels)
        {
            qualityLevels = 0;
            return sampleType == MultiSampleType.None;
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio { get { return Height == 0 ? 0f : (float)Width / Height; } }

        // As XNA: world, view and projection, then perspective divide, then to pixels.
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = world * view * projection;
            float x = source.X * m.M11 + source.Y * m.M21 + source.Z * m.M31 + m.M41;
            float y = source.X * m.M12 + source.Y * m.M22 + source.Z * m.M32 + m.M42;
            float z = source.X * m.M13 + source.Y * m.M23 + source.Z * m.M33 + m.M43;
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (Math.Abs(w - 1f) > float.Epsilon) { x /= w; y /= w; z /= w; }
            return new Vector3((x + 1f) * 0.5f * Width + X, (-y + 1f) * 0.5f * Height + Y, z * (MaxDepth - MinDepth) + MinDepth);
        }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool DepthBufferEnable { get; set; }
        public CullMode CullMode { get; set; }

        internal RenderState()
        {
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
            DepthBufferEnable = true;
            CullMode = CullMode.CullCounterClockwiseFace;
        }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int VertexStride { get; private set; }

        /// <summary>
        /// offsetInBytes is dropped, unlike XNA, whose VertexStream also keeps it as OffsetInBytes.
        /// </summary>
        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        readonly VertexStream[] streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };
        public VertexStream this[int index] { get { return streams[index]; } }
    }

    public class GraphicsDevice
    {
        readonly RenderTarget2D[] renderTargets = new RenderTarget2D[4];

        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        internal GraphicsDevice()
        {
            // The back buffer, viewport and depth buffer are always 640 by 480, whereas XNA sizes
            // them from the presentation parameters given when the device is made.
            PresentationParameters = new PresentationParameters { BackBufferWidth = 640, BackBufferHeight = 480, BackBufferFormat = SurfaceFormat.Color };
            Viewport = new Viewport { Width = 640, Height = 480, MinDepth = 0f, MaxDepth = 1f };
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
            DepthStencilBuffer = new DepthStencilBuffer(this, 640, 480, DepthFormat.Depth24Stencil8Single, MultiSampleType.None, 0);
        }

        public void Clear(Color color) { }
        /// <summary>
        /// The target is only stored and the viewport stays as it was, unlike XNA, which resets the
        /// viewport to cover the newly set target.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) { renderTargets[renderTargetIndex] = renderTarget; }
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public DepthFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            Format = format;
            MultiSampleType = multiSampleType;
            MultiSampleQuality = multiSampleQuality;
        }
    }

    public abstract class Texture : GraphicsResource { }

    public class Texture2D : Texture
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        internal Array Data { get; private set; }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
        }

        public void SetData<T>(T[] data) where T : struct { Data = (T[])data.Clone(); }
    }

    public class ResolveTexture2D : Texture2D
    {
        /// <summary>
        /// numberLevels and format are dropped, so the texture records only its size, unlike XNA,
        /// which keeps the level count and surface format.
        /// </summary>
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height) { }
    }

    public class RenderTarget2D : GraphicsResource
    {
        Texture2D texture;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            Format = format;
        }

        public Texture2D GetTexture()
        {
            // The same texture comes back on every call, and since nothing is ever rendered it
            // holds no pixels; its Data stays null until SetData is called on it.
            if (texture == null) texture = new Texture2D(GraphicsDevice, Width, Height);
            return texture;
        }
    }

    public struct VertexElement
    {
        public short Stream { get; set; }
        public short Offset { get; set; }
        public VertexElementFormat VertexElementFormat { get; set; }
        public VertexElementMethod VertexElementMethod { get; set; }
        public VertexElementUsage VertexElementUsage { get; set; }

        /// <summary>
        /// usageIndex is dropped, unlike XNA, whose VertexElement keeps it as UsageIndex.
        /// </summary>
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod,
            VertexElementUsage elementUsage, byte usageIndex)
            : this()
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            GraphicsDevice = graphicsDevice;
            this.elements = (VertexElement[])elements.Clone();
        }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };

        public static int SizeInBytes { get { return 16; } }
    }

    public class VertexBuffer : GraphicsResource
    {
        internal VertexBuffer(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }
    }

    public class IndexBuffer : GraphicsResource
    {
        internal IndexBuffer(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }
    }

    // Effects: parameters of any name exist; each keeps the last value set (as floats), zeros before.
    public class EffectParameter
    {
        /// <summary>
        /// Every SetValue overload replaces this array with the value's components, and the getters
        /// read it with no type check, unlike XNA, where a value must fit the parameter's declared
        /// type: SetValue(2f) followed by GetValueVector3() gives (2, 0, 0).
        /// </summary>
        float[] values = new float[0];

        public string Name { get; private set; }

        internal EffectParameter(string name) { Name = name; }

        internal EffectParameter Copy()
        {
            return new EffectParameter(Name) { values = (float[])values.Clone() };
        }

        void Set(params float[] v) { values = v; }

        public void SetValue(int value) { Set(value); }
        public void SetValue(float value) { Set(value); }
        public void SetValue(Vector2 value) { Set(value.X, value.Y); }
        public void SetValue(Vector3 value) { Set(value.X, value.Y, value.Z); }
        public void SetValue(Vector4 value) { Set(value.X, value.Y, value.Z, value.W); }
        public void SetValue(Matrix value) { Set(Flatten(value)); }

        public void SetValue(Vector4[] value)
        {
            float[] v = new float[value.Length * 4];
            for (int i = 0; i < value.Length; i++)
            {
                v[i * 4] = value[i].X; v[i * 4 + 1] = value[i].Y; v[i * 4 + 2] = value[i].Z; v[i * 4 + 3] = value[i].W;
            }
            Set(v);
        }

        static float[] Flatten(Matrix m)
        {
            return new float[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                                 m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 };
        }

        float At(int i) { return i < values.Length ? values[i] : 0f; }

        public Vector3 GetValueVector3() { return new Vector3(At(0), At(1), At(2)); }
        public Vector4 GetValueVector4() { return new Vector4(At(0), At(1), At(2), At(3)); }

        public float[] GetValueSingleArray(int count)
        {
            float[] r = new float[count];
            for (int i = 0; i < count; i++) r[i] = At(i);
            return r;
        }
    }

    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter p;
                // An unknown name adds a zeroed parameter, where XNA returns null, so a null check
                // on a lookup never fires here.
                if (!parameters.TryGetValue(name, out p)) parameters[name] = p = new EffectParameter(name);
                return p;
            }
        }

        internal void CopyFrom(EffectParameterCollection source)
        {
            foreach (KeyValuePair<string, EffectParameter> kv in source.parameters) parameters[kv.Key] = kv.Value.Copy();
        }
    }

    public class EffectPass
    {
        public string Name { get; private set; }
        internal EffectPass(string name) { Name = name; }
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        /// <summary>
        /// Every technique gets the same three passes, P0 to P2, so a loop over Passes runs three
        /// times whatever effect XNA would have loaded.
        /// </summary>
        internal EffectPassCollection() : base(new List<EffectPass> { new EffectPass("P0"), new EffectPass("P1"), new EffectPass("P2") }) { }
    }

    public class EffectTechnique
    {
        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
        internal EffectTechnique(string name) { Name = name; Passes = new EffectPassCollection(); }
    }

    // Techniques of any name exist, as do parameters.
    public class EffectTechniqueCollection
    {
        readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        public EffectTechnique this[string name] { get { return Get(name); } }

        EffectTechnique Get(string name)
        {
            EffectTechnique t = techniques.Find(x => x.Name == name);
            // An unknown name adds a new technique with those three passes, where XNA returns
            // null.
            if (t == null) techniques.Add(t = new EffectTechnique(name));
            return t;
        }

        internal void CopyFrom(EffectTechniqueCollection source)
        {
            foreach (EffectTechnique t in source.techniques) Get(t.Name);
        }
    }

    public class EffectPool { }

    public class Effect : GraphicsResource
    {
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        internal Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = Techniques["Default"];
        }

        protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource)
            : this(graphicsDevice)
        {
            Parameters.CopyFrom(cloneSource.Parameters);
            Techniques.CopyFrom(cloneSource.Techniques);
            CurrentTechnique = Techniques[cloneSource.CurrentTechnique.Name];
        }

        public virtual Effect Clone(GraphicsDevice device) { return new Effect(device, this); }
        public void Begin() { }
        public void End() { }
        public void CommitChanges() { }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice graphicsDevice, EffectPool effectPool) : base(graphicsDevice) { }

        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        /// <summary>
        /// DiffuseColor starts at zero here because the parameter holds zeros until set, whereas
        /// XNA's BasicEffect starts with a white diffuse color.
        /// </summary>
        public Vector3 DiffuseColor { get { return Parameters["DiffuseColor"].GetValueVector3(); } set { Parameters["DiffuseColor"].SetValue(value); } }
        public Vector3 EmissiveColor { get { return Parameters["EmissiveColor"].GetValueVector3(); } set { Parameters["EmissiveColor"].SetValue(value); } }
        public bool VertexColorEnabled { get; set; }
    }

    public class SpriteFont
    {
        internal SpriteFont() { }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }

        /// <summary>
        /// "\r\n" and "\n" each become one space, so every DrawString call adds exactly one entry
        /// to StandIn.FrameText; font, position and color are ignored.
        /// </summary>
        static void Keep(string text) { StandIn.FrameText.Add(text.Replace("\r\n", " ").Replace('\n', ' ')); }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { Keep(text); }
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { Keep(text.ToString()); }
    }

    // Models: mesh-level buffers, parts with their draw ranges and effect.
    public class ModelMeshPart
    {
        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int StartIndex { get; internal set; }
        public int PrimitiveCount { get; internal set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public VertexDeclaration VertexDeclaration { get; internal set; }
        public Effect Effect { get; set; }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts) { }
    }

    public class ModelMesh
    {
        public VertexBuffer VertexBuffer { get; internal set; }
        public IndexBuffer IndexBuffer { get; internal set; }
        public ModelMeshPartCollection MeshParts { get; internal set; }
    }

    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
    }

    public class Model
    {
        public ModelMeshCollection Meshes { get; internal set; }
    }
}
