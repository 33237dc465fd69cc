// Stands in for the game's backend's part of the Raltero menu: the name changes a player's sync saves are counted.
using System;
using System.Collections.Generic;

public static partial class GameServer
{
    // A player kept before this sync whose posted name differs from the kept one has changed it: the count is the server's, not the posted one.
    static void CountNameChange(Dictionary<string, object> player, Dictionary<string, object> body)
    {
        long count = player.ContainsKey("nameChangeCount") ? Convert.ToInt64(player["nameChangeCount"]) : 0L;
        string name = Value(body, "playerName");
        if (name != null && player.ContainsKey("version") && name != Value(player, "playerName"))
        {
            count++;
        }
        body["nameChangeCount"] = count;
    }
}
