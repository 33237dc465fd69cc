using System;

// What the device tells the server about the player's posts, sent with each player post: how many, first and last.
public class PlayerAnalytics : IStorable, IStorableRoot
{
    public int updateCount;
    public long firstUpdateTicks;
    public long lastUpdateTicks;

    void IStorableRoot.GetInfo(out string key)
    {
        key = "TriPeaksPlayerAnalyticsV1";
    }

    object IStorable.Clone()
    {
        return this.MemberwiseClone();
    }

    public void Update()
    {
        lastUpdateTicks = DateTime.UtcNow.Ticks;
        if (updateCount++ == 0)
        {
            firstUpdateTicks = lastUpdateTicks;
        }
    }
}
