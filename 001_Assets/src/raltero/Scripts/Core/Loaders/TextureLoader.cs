/// <summary>
/// Helper class to dynamically load Android/iOS textures for a given device platform
/// </summary>
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using Raltero.Api;

public static class TextureLoader
{
    private static DummyBehavior dummyBehavior;

    /// <summary>
    /// Loads a texture for a particular platform
    /// </summary>
    /// <param name="filePath">
    /// The full path of the file  to the texture resouce (with extension)
    /// </param>
    /// <returns>
    /// A Texture object
    /// </returns>
    public static Texture LoadTexture(string filePath, LoadTextureComplete textureComplete)
    {
        Texture resultValue = null;

        if (File.Exists(filePath))
        {
            // Determine texturing format
            TextureFormat format;
            if (RalteroApplication.Instance.IsIos)
            {
                format = (Path.GetExtension(filePath) == ".jpg") ? TextureFormat.PVRTC_RGB4 : TextureFormat.PVRTC_RGBA4;
            }
            else if (RalteroApplication.Instance.IsAndroid)
            {
                format = (Path.GetExtension(filePath) == ".jpg") ? TextureFormat.RGB565 : TextureFormat.ARGB4444;
            }
            else
            {
                format = (Path.GetExtension(filePath) == ".jpg") ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            }

            if (textureComplete != null)
            {
                Dummy.StartCoroutine(LoadTextureAsynch(filePath, format, textureComplete));
            }
            else
            {
                resultValue = LoadTextureSynch(filePath, format);
            }
        }

        return resultValue;
    }

    #region helpers

    /// <summary>
    /// Loads the texture asynchronously.
    /// </summary>
    /// <returns>
    /// The texture asynch completed, if there were no errors then the texture is passed
    /// back to the caller in the event arg
    /// </returns>
    /// <param name='filePath'>
    /// File path.
    /// </param>
    /// <param name='format'>
    /// Format.
    /// </param>
    public static IEnumerator LoadTextureAsynch(string filePath, TextureFormat format, LoadTextureComplete textureComplete)
    {
        // Cannot pass a result out of coroutines
        string url = string.Format("file://{0}", filePath);
        var www = new WWW(url);
        while(!www.isDone)
        {
            yield return www;
        }

        Texture2D texture = null;
        if (www.error == null)
        {
            texture = new Texture2D(4, 4, format, false);
            www.LoadImageIntoTexture(texture);
        }

        textureComplete(texture);
    }

    /// <summary>
    /// Loads the texture synchronously.
    /// </summary>
    /// <returns>
    /// The texture.
    /// </returns>
    /// <param name='filePath'>
    /// File name.
    /// </param>
    /// <param name='format'>
    /// Format.
    /// </param>
    public static Texture LoadTextureSynch(string filePath, TextureFormat format)
    {
        var texs = new Texture2D(4, 4, format, false);
        try
        {
            texs.LoadImage(UnityUtils.ReadFile(filePath));
        }
        catch(Exception)
        {
            return null;
        }

        return texs;
    }

    /// <summary>
    /// We can't just rip any gameobject to load textures.
    /// Use a dummy behavior object to load the stuff when we need to
    /// </summary>
    private static MonoBehaviour Dummy
    {
        get
        {
            lock (typeof(TextureLoader))
            {
                if (dummyBehavior == null)
                {
                    dummyBehavior = DummyBehavior.CreateGameObject("loadTextureDummy", null);
                }
            }

            return dummyBehavior;
        }
    }

    #endregion helpers
}
