/*
 * Starts the plug-in in a host world, runs five timed phases and prints its readings after each
 * one, then destroys the plug-in. Each phase sets the LeftAlt key and runs frames that move the
 * boar along x and the player and camera together along z. It then prints focus, stamina, label,
 * auras, footprints and the Tracking level.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using static System.Console;

namespace HuntersInstinct.Example
{
    /// <summary>Starts Hunter's Instinct as the game would and prints what it does, phase by phase.</summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Falls back to BepInEx/config when no folder is given. The using statement disposes
            // the world when Main ends, after the plug-in has been destroyed.
            using var world = new HostWorld(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
            Out.WriteLine("Loaded " + world.Plugin.Info.Metadata.Name + " " + world.Plugin.Info.Metadata.Version);
            Out.WriteLine("Config: " + world.Plugin.Config.ConfigFilePath);
            void Phase(string name, bool held, float seconds, float playerSpeed = 0f)
            {
                world.Hold(held);
                world.Run(seconds, () =>
                {
                    // The boar moves 1.5 m/s along x, 0.025 m per frame. Over the 13.5 s of all
                    // phases it goes from x = -5 to about 15.25.
                    world.Boar.transform.position += new Vector3(1.5f * HostWorld.FrameSeconds, 0f, 0f);
                    world.LocalPlayer.transform.position += new Vector3(0f, 0f, playerSpeed * HostWorld.FrameSeconds);
                    // The camera moves with the player to keep its offset. Only the third phase
                    // moves them, at 1.5 m/s for 2 s, so 3 m.
                    world.Camera.transform.position += new Vector3(0f, 0f, playerSpeed * HostWorld.FrameSeconds);
                });
                Out.WriteLine($"-- {name} (t = {Time.time:F1} s)");
                Out.WriteLine($"   focus: {world.FocusProgress()?.ToString("P0") ?? "not drawn"}, stamina: {world.LocalPlayer.GetStamina():F1}, " +
                              $"label: {world.FocusLabel()?.text ?? "hidden"}");
                foreach (var aura in world.Auras()) Out.WriteLine($"   aura on {aura.Target.gameObject.name} at {aura.Rect} {aura.Color}");
                var prints = world.Footprints();
                var colour = new MaterialPropertyBlock();
                // Copies the last print's colours into a fresh block. With no prints the block
                // stays empty and GetColor gives the default colour.
                prints.LastOrDefault()?.GetPropertyBlock(colour);
                Out.WriteLine($"   footprints: {prints.Count}" + (prints.Count > 0
                    ? $", from {prints.First().transform.position} to {prints.Last().transform.position}, " +
                      $"{prints.Last().GetComponent<MeshFilter>().sharedMesh.name} {colour.GetColor(Shader.PropertyToID("_Color"))}" : ""));
                Out.WriteLine($"   Tracking level: {world.TrackingLevel}");
            }
            Phase("holding LeftAlt", true, 2f);
            Phase("still holding: localization completes", true, 2.5f);
            Phase("tracking, the player walks after the boar", true, 2f, 1.5f);
            Phase("released", false, 3f);
            Phase("auras faded; the boar, still in range, leaves prints", false, 4f);
            UnityEngine.Object.Destroy(world.Plugin);
            Out.WriteLine("Plug-in destroyed");
        }
    }
}
