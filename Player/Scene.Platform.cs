// The platform's part of the first scene: what the container hands the game (services, dialogs, sideloading) and its scene objects.
using UnityEngine;

public static partial class Program
{
    // The container's services, after the editor boot's and before the scene.
    static void LoadPlatformServices()
    {
    }

    static void LoadPlatform()
    {
    }
}
