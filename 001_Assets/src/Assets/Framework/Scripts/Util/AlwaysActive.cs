/// <summary>
/// Declares no members of its own, so it exposes only what SceneSingleton&lt;AlwaysActive&gt;
/// provides.
/// </summary>
public class AlwaysActive : SceneSingleton<AlwaysActive>
{
}
