namespace Raltero.Utils
{
    /// <summary>
    /// An object that carries named extensions.
    /// </summary>
    public interface IExtensionSupport
    {
        bool HasExtensions { get; }

        bool HasExtension(string name);

        T GetExtension<T>(string name) where T : class;
    }
}
