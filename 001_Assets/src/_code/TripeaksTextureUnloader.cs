// Switch for the unloading of textures: off while the game restarts, on again when TriPeaks wakes.
public static class TripeaksTextureUnloader
{
    public static bool disableUnloading;
}
