// Stand-in for the Unity engine: the namespace root.
namespace UnityEngine { }
