/// <summary>
/// A panel that shows a DIPS campaign popup.
/// </summary>
public interface IDIPSPanel
{
}
