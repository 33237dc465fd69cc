/*
 * Holds the avatar loader and the name, rank and points fields of one row.
 */
using UnityEngine;

public class LeaderboardRankRow : MonoBehaviour {

    public UrlToImage urlToImage;
    public TextField textName;
    public TextField textRank;
    public TextField textPoints;
}
