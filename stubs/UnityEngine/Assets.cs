// Stand-in for Unity's asset loading (AssetBundle, WWW, Resources, async operations) and plain asset types (AudioClip, Sprite, textures).
using System;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>Done from the frame after it was made.</summary>
    public class AsyncOperation : YieldInstruction
    {
        readonly int m_StartFrame = Time.frameCount;

        public bool isDone => Time.frameCount > m_StartFrame;
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal Object[] m_Assets;

        public Object[] allAssets => m_Assets;
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        /// <summary>No assets are stored as resources here.</summary>
        public Object asset => null;
    }

    public sealed class AssetBundle : Object
    {
        static readonly Dictionary<string, Func<Object[]>> s_Registered = new Dictionary<string, Func<Object[]>>();

        Func<Object[]> m_Make;
        readonly List<Object> m_Loaded = new List<Object>();

        AssetBundle() { }

        /// <summary>Host only: the bundle file fileName; makeAssets makes its assets (prefabs) at each load.</summary>
        public static void Register(string fileName, Func<Object[]> makeAssets) { s_Registered[fileName] = makeAssets; }

        internal static void ResetAll() { s_Registered.Clear(); }

        internal static AssetBundle Open(string path)
        {
            string file = Path.GetFileName(path);
            if (!s_Registered.TryGetValue(file, out Func<Object[]> make)) return null;
            return new AssetBundle { m_Name = file, m_Make = make };
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            // The assets are made at once here, with Awake held until all of them exist, though
            // the request reports done only from the next frame. Unity loads them in the
            // background.
            Object[] assets = EngineHost.Deferred(m_Make);
            m_Loaded.AddRange(assets);
            return new AssetBundleRequest { m_Assets = assets };
        }

        /// <summary>With true, destroys the assets loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Loaded) DestroyImmediate(o);
            m_Loaded.Clear();
            m_Destroyed = true;
        }
    }

    /// <summary>Loads only local files: a path or a file:// url naming a registered asset bundle.</summary>
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int m_StartFrame = Time.frameCount;
        readonly AssetBundle m_Bundle;

        public WWW(string url)
        {
            m_Bundle = AssetBundle.Open(url.StartsWith("file://") ? url.Substring(7) : url);
        }

        public AssetBundle assetBundle => m_Bundle;
        public override bool keepWaiting => Time.frameCount <= m_StartFrame;

        /// <summary>No download buffer is held here: nothing to release.</summary>
        public void Dispose() { }
    }

    public static class Resources
    {
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest();
        /// <summary>
        /// Unloads nothing here, while Unity frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class AudioClip : Object
    {
        public float length = 1f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { m_Name = name, length = (float)lengthSamples / frequency };
    }

    public class Texture : Object
    {
        public int width = 1;
        public int height = 1;
    }

    public enum TextureFormat { RGB24 = 3 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored here.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>
        /// Copies no pixels here, while Unity reads them from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Does nothing here, while Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>A blank (black) PNG of the texture's size: nothing is rendered here.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 2;
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] buffer = new byte[12 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(buffer, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buffer, 4);
            data.CopyTo(buffer, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= buffer[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(8 + data.Length), ~crc);
            s.Write(buffer, 0, buffer.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        /// <summary>
        /// The pivot is ignored here, while Unity stores it in the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}
