// Stand-in for XNA Game Studio 3.1's content loading (Microsoft.Xna.Framework.Content). It reads no
// file: Load<T> returns a blank placeholder of the asked type, cached by asset name.
using System;
using System.Collections.Generic;
using InstancePipeline;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager : IDisposable
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        /// <summary>
        /// serviceProvider is ignored, null included; XNA's ContentManager throws
        /// ArgumentNullException for null and takes its graphics device from that provider.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider)
        {
            RootDirectory = string.Empty;
        }

        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
                loaded[assetName] = asset = Create(typeof(T), assetName);
            if (!(asset is T))
                throw new ContentLoadException("Asset " + assetName + " was loaded as " + asset.GetType().Name + ", not " + typeof(T).Name + ".");
            return (T)asset;
        }

        static object Create(Type type, string assetName)
        {
            // Every texture is 64 by 64 whatever the asset; XNA gives the size stored in the
            // asset.
            if (type == typeof(Texture2D)) return new Texture2D(null, 64, 64);
            if (type == typeof(SpriteFont)) return new SpriteFont();
            if (type == typeof(Effect)) return new Effect(null);
            if (type == typeof(SoundEffect)) return new SoundEffect();
            if (type == typeof(Model)) return CreateModel();
            if (type == typeof(InstancedModel)) return new InstancedModel(new[] { new InstancedModelPart(50, new Effect(null)) });
            throw new ContentLoadException("The stand-in has no placeholder of type " + type.Name + " for " + assetName + ".");
        }

        // One mesh of two parts; their original effects differ only in EmissiveColor, black then white.
        static Model CreateModel()
        {
            VertexDeclaration declaration = new VertexDeclaration(null, VertexPositionColor.VertexElements);
            ModelMeshPart[] parts = new ModelMeshPart[2];
            for (int i = 0; i < parts.Length; i++)
            {
                BasicEffect effect = new BasicEffect(null, null);
                effect.DiffuseColor = new Vector3(0.8f);
                effect.EmissiveColor = i == 0 ? Vector3.Zero : Vector3.One;
                parts[i] = new ModelMeshPart
                {
                    NumVertices = 3, StartIndex = i * 3, PrimitiveCount = 1,
                    VertexStride = VertexPositionColor.SizeInBytes, VertexDeclaration = declaration, Effect = effect
                };
            }
            ModelMesh mesh = new ModelMesh
            {
                VertexBuffer = new VertexBuffer(null), IndexBuffer = new IndexBuffer(null),
                MeshParts = new ModelMeshPartCollection(parts)
            };
            return new Model { Meshes = new ModelMeshCollection(new[] { mesh }) };
        }

        public virtual void Unload()
        {
            foreach (object asset in loaded.Values)
            {
                IDisposable d = asset as IDisposable;
                if (d != null) d.Dispose();
            }
            loaded.Clear();
        }

        public void Dispose() { Unload(); }
    }
}
