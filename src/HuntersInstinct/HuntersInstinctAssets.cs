/*
 * Loads the embedded PNG into a texture and a sprite kept in the static TrackingIcon. Any failure
 * along the way leaves it null and logs a warning instead of throwing. Dispose destroys the
 * texture and the sprite, then clears the property.
 */
using System;
using System.IO;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace HuntersInstinct
{
    /// <summary>The Tracking skill icon, loaded from the PNG embedded in the plug-in.</summary>
    internal static class HuntersInstinctAssets
    {
        private const string IconResource = "HuntersInstinct.assets.TrackingIcon.png";

        internal static Sprite TrackingIcon { get; private set; }

        internal static void Load(ManualLogSource logger)
        {
            try
            {
                using Stream stream = typeof(HuntersInstinctAssets).Assembly.GetManifestResourceStream(IconResource)
                    ?? throw new FileNotFoundException("Embedded resource missing.", IconResource);
                // ReadExactly throws if the stream ends early, and the catch below turns that into
                // the warning.
                var data = new byte[stream.Length];
                stream.ReadExactly(data);
                // 2×2 is only a starting size; LoadImage sets the real one.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "HuntersInstinct.TrackingIcon" };
                if (!texture.LoadImage(data))
                {
                    Object.Destroy(texture);
                    throw new InvalidDataException(IconResource + " is not a readable image.");
                }
                TrackingIcon = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            catch (Exception error)
            {
                // A failed load always ends with null, even after an earlier successful call.
                TrackingIcon = null;
                logger.LogWarning("Tracking icon unavailable; the skill uses a built-in icon: " + error.Message);
            }
        }

        internal static void Dispose()
        {
            // This is Unity's null check, so an already destroyed sprite also counts as absent.
            if (TrackingIcon)
            {
                Object.Destroy(TrackingIcon.texture);
                Object.Destroy(TrackingIcon);
            }
            TrackingIcon = null;
        }
    }
}
