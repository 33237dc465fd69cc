// A clock that movers can follow instead of Time.time.
public interface ISynchronizedTimeSource
{
    float time { get; }
}
