/*
 * Decoded per-level progress for one track, with Encode packing it back into the stored base64
 * form. Each level has three flags kept in index order, and the packing writes them in that order,
 * three bits per level, most significant bit first.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class PlayerLevelData
{
    public int trackId;
    public int levelIndex;
    public bool complete;
    public bool speed;
    public bool streak;
}

public class PlayerLevelTrack
{
    public int trackId;
    /// <summary>
    /// Index i holds level i; levels are only ever appended at the end.
    /// </summary>
    public List<PlayerLevelData> levels;

    public void UpdateLevelProgress(int levelIdx, bool complete, bool speed, bool streak, bool additive = true)
    {
        if (levels == null)
        {
            levels = new List<PlayerLevelData>();
        }

        PlayerLevelData levelData;
        // An existing index is updated, an index equal to Count appends a level, and anything
        // further is logged and ignored, so no gaps appear.
        if (levelIdx < levels.Count)
        {
            levelData = levels[levelIdx];
        }
        else if (levelIdx <= levels.Count)
        {
            levelData = new PlayerLevelData();
            levelData.trackId = this.trackId;
            levelData.levelIndex = levelIdx;
            levels.Add(levelData);
        }
        else
        {
            Debug.LogWarning(string.Format("Failed to update level progress. trackId:{0} levelIdx: {1} complete:{2} speed:{3} streak:{4} additive:{5}",
                                        trackId, levelIdx, complete, speed, streak, additive));
            return;
        }

        // Additive mode only sets flags and never clears them; otherwise all three flags are
        // overwritten.
        if (additive)
        {
            levelData.complete = (levelData.complete) ? true : complete;
            levelData.speed = (levelData.speed) ? true : speed;
            levelData.streak = (levelData.streak) ? true : streak;
        }
        else
        {
            levelData.complete = complete;
            levelData.speed = speed;
            levelData.streak = streak;
        }
    }

    public PlayerLevelData GetLevelData(int levelIdx)
    {
        if (levels == null)
        {
            return null;
        }

        if (levelIdx < levels.Count)
        {
            return levels[levelIdx];
        }
        else
        {
            return null;
        }
    }

    public string Encode()
    {
        // Expects levels to be non-null, which UpdateLevelProgress ensures.
        if (levels.Count == 0)
        {
            return string.Empty;
        }

        // Two levels, the first complete with speed and the second complete, need 6 bits in 1
        // byte: 11010000, which encodes as "0A=="; unused bits stay zero.
        float bitCount = 3 * levels.Count;
        int byteCount = Mathf.CeilToInt(bitCount / 8);
        byte[] bytes = new byte[byteCount];

        for (int i = 0; i < levels.Count; i++)
        {
            PlayerLevelData data = levels[i];

            for (int bitIdx = 0; bitIdx < 3; bitIdx++)
            {
                bool bit = false;
                if (bitIdx == 0)
                {
                    bit = data.complete;
                }
                else if (bitIdx == 1)
                {
                    bit = data.speed;
                }
                else if (bitIdx == 2)
                {
                    bit = data.streak;
                }

                if (bit)
                {
                    int bitShift = i * 3 + bitIdx;
                    int byteIdx = bitShift / 8;
                    int bitIdx2 = bitShift % 8;
                    bytes[byteIdx] |= (byte)(1 << (7 - bitIdx2));
                }
            }
        }


        string encoded = Convert.ToBase64String(bytes);
        return encoded;
    }
}
