using UnityEngine;

// Loads a cubemap asynchronously from resources, this lets Unity schedule the individual loads
// across frames (so the game doesn't hard-hitch) and also allows us to load mip-levels. We also
// don't load the alpha-channel in our textures.
//
// Only downside is that all mip-levels get loaded from disk / cached in memory, not just the one
// we request.
public class CubemapResource : MonoBehaviour
{
    public static void LoadFromResources(string path, int size, bool shrink, Cubemap existing, bool loadAsync = true, System.Action<Cubemap> onLoaded = null)
    {
        Global.instance.StartCoroutine(LoadFromResourcesCo(path, size, shrink, existing, loadAsync, onLoaded));
    }

    static System.Collections.IEnumerator LoadFromResourcesCo(string path, int size, bool shrink, Cubemap existing, bool loadAsync, System.Action<Cubemap> onLoaded)
    {
        // Shrink halves the size and loads mip 1 of each face, so a 512 request yields 256 faces
        // in RGB565.
        int actual_size = shrink ? size / 2 : size;
        TextureFormat format = shrink ? TextureFormat.RGB565 : TextureFormat.RGB24;

        var cubemap = existing != null ? existing : new Cubemap(actual_size, format, false);

        for (int i = 0; i < 6; ++i)
        {
            byte[] data = null;

            if (!loadAsync)
            {
                // Faces are loaded from path0.jpg through path5.jpg in CubemapFace order.
                data = Resources.Load<TextAsset>($"{path}{i}.jpg").bytes;
            }
            else
            {
                var request = Resources.LoadAsync<TextAsset>($"{path}{i}.jpg");
                yield return request;
                data = ((TextAsset)request.asset).bytes;
            }

            // The 16x16 size is a placeholder; LoadImage resizes the texture. Mipmaps are only
            // made when shrinking, since only then is mip 1 read.
            var tex = new Texture2D(16, 16, TextureFormat.RGB24, shrink);
            tex.LoadImage(data);

            var pixels = tex.GetPixels(shrink ? 1 : 0);
            // The temporary texture is destroyed once its pixels are copied, so each face does not
            // leak a texture.
            Destroy(tex);
            cubemap.SetPixels(pixels, (CubemapFace)i);
        }

        // Apply runs once after all six faces are set, so only one upload is made.
        cubemap.Apply();

        if (onLoaded != null)
        {
            onLoaded(cubemap);
        }
    }
}
