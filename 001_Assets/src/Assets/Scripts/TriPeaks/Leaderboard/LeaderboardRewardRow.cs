/*
 * Holds the rank and reward text fields of one reward row.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardRewardRow : MonoBehaviour
{
    public TextField textRank;
    public TextField textReward;
}
