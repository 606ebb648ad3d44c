/*
 * Keeps one texture per key, loaded from image bytes on the first request and reference-counted
 * after that. Each GetTexture call needs a matching ReleaseTexture for the same key. The last
 * release disposes the texture and removes its entry, so IsEmpty shows whether any texture is
 * still held.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace CraftStudio.Render
{
    public class TextureCache<T>
    {
        readonly GraphicsDevice graphicsDevice;

        readonly Dictionary<T, TextureEntry> cache = new Dictionary<T, TextureEntry>();

        public TextureCache(GraphicsDevice _graphicsDevice)
        {
            graphicsDevice = _graphicsDevice;
        }

        public bool IsEmpty()
        {
            return cache.Count == 0;
        }

        public Texture2D GetTexture(T _id, byte[] _textureData)
        {
            TextureEntry cacheData;
            // When the key is already cached, the passed bytes are ignored and the loaded texture
            // is returned.
            if (!cache.TryGetValue(_id, out cacheData))
            {
                MemoryStream textureStream = new MemoryStream(_textureData);
                // Premultiplied, as the renderer's alpha blending expects.
                Texture2D texture = Texture2D.FromStream(graphicsDevice, textureStream, DefaultColorProcessors.PremultiplyAlpha);
                textureStream.Dispose();

                cacheData = new TextureEntry { referenceCount = 1, texture = texture };

                cache[_id] = cacheData;
            }
            else
            {
                cacheData.referenceCount++;
            }

            return cacheData.texture;
        }

        public void ReleaseTexture(T _id)
        {
            // Throws KeyNotFoundException for a key that is not cached, such as one already fully
            // released.
            TextureEntry cacheData = cache[_id];

            cacheData.referenceCount--;

            if (cacheData.referenceCount == 0)
            {
                cacheData.texture.Dispose();
                cache.Remove(_id);
            }
        }

        /// <summary>
        /// A class rather than a struct, so changing the count through the looked-up entry updates
        /// the stored one.
        /// </summary>
        sealed class TextureEntry
        {
            public int referenceCount;
            public Texture2D texture;
        }
    }
}
