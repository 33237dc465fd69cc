/*
 * Downloads a texture from a URL under a given name, delivering the Texture2D through a result
 * handler.
 */
using Raltero.Utils;
using UnityEngine;

namespace Raltero.Api
{
    public interface ITextureDownloadService
    {
        void DownloadTexture(string url, string textureName, AsyncResultHandler<Texture2D> clientHandler);
    }
}
