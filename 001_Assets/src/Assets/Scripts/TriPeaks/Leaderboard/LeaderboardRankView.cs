/*
 * Builds the leaderboard ranking list. ShowRanks requests top scores for the current event and,
 * when the response arrives, instantiates one row per player from rowTemplate, fills in names,
 * ranks, points and avatars, and adds the rows to the scroll view. The local player's row is kept
 * in currentPlayerRank so UpdateCurrentPlayerRank can later redraw its name and picture from
 * PlayerData. SetPlayerPic picks either a Facebook profile image or an in-game preset portrait and
 * gives the row a cloned material carrying that texture and its UVs. The mask is reinitialized
 * after rows change, and each downloaded avatar adds its renderers to the mask.
 */
using System;
using UnityEngine;
using Ixviro.V1_0;

using Dispatcher = Ixviro.V1_0.Dispatcher;
using euScrollView = Ixviro.V1_0.euScrollView;
using euSizeType = Ixviro.V1_0.euSizeType;
using euView = Ixviro.V1_0.euView;
using SubView = Ixviro.V1_0.euScrollView.SubView;
using ScrollView = Ixviro.V1_0.euScrollView;
using euViewRow = Ixviro.V1_0.euScrollView.euViewRow;

public class LeaderboardRankView : MonoBehaviour
{
    public euScrollView scrollView;
    public GameObject rowTemplate;
    public MaskPlane mask;
    /// <summary>
    /// Upper bound on rows built; a larger response is cut to this many.
    /// </summary>
    public int maxNumRows;
    /// <summary>
    /// The local player's row in the latest list, or null until ShowRanks finds one.
    /// </summary>
    public GameObject currentPlayerRank;
    /// <summary>
    /// Vertical spacing per row, as a percentage of the parent's height.
    /// </summary>
    public float heightPercent = 33.0f;

    public void ShowRanks(Dispatcher sender)
    {
        // Reset and hidden first so nothing stale is visible while the request is pending; if the
        // request fails, the view stays hidden.
        currentPlayerRank = null;
        scrollView.gameObject.SetActive(false);

        TripeaksAnalyticsV2.SendUIEvent("leaderboard", "leaderboard_main", "ranking", "show");
        LeaderboardEventPlayerData playerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
        if (playerData == null)
        {
            return;
        }
        LeaderboardEventStaticData eventData = playerData.GetEventData();
        if (eventData == null)
        {
            return;
        }

        // The player's own rank is sent with the event id; rows are only built inside the
        // callback.
        LeaderboardNetwork.GetTopScores(eventData.eventId, playerData.rank, (BaseNetworkResponse response) =>
        {
            LeaderboardServerPlayer[] players = (LeaderboardServerPlayer[])(response.response);
            if (!response.success || players == null)
            {
                return;
            }
            // E.g. 50 players with maxNumRows 20 gives 20 rows.
            int numRanks = Mathf.Min(players.Length, maxNumRows);
            euViewRow[] rows = new euViewRow[numRanks];
            string currentPlayerId = playerData.GetPlayerId();
            LeaderboardPlayerInfo currPlayerInfo = LeaderboardEventPlayerDB.Inst.GetPlayerInfo();
            for (int i = 0; i < numRanks; i++)
            {
                LeaderboardServerPlayer rank = players[i];
                GameObject rankRow = UnityEngine.Object.Instantiate(rowTemplate);
                if (rank.playerId == currentPlayerId)
                {
                    currentPlayerRank = rankRow;
                }
                // For the player's own row, locally cached profile values replace the server's,
                // each only when non-empty.
                if (rank.playerId == currentPlayerId)
                {
                    //Restore new FB info local cached into rank list display
                    if (!string.IsNullOrEmpty(currPlayerInfo.facebookId))
                    {
                        rank.facebookId = currPlayerInfo.facebookId;
                    }
                    if (!string.IsNullOrEmpty(currPlayerInfo.name))
                    {
                        rank.displayName = currPlayerInfo.name;
                    }
                    if (!string.IsNullOrEmpty(currPlayerInfo.picId))
                    {
                        rank.picId = currPlayerInfo.picId;
                    }
                }
                // ProfilePageHelper receives the ids and name of the row's player.
                rankRow.GetComponent<ProfilePageHelper>().fbId = rank.facebookId;
                rankRow.GetComponent<ProfilePageHelper>().uuid = rank.playerId;
                rankRow.GetComponent<ProfilePageHelper>().displayName = rank.displayName;
                rankRow.GetComponent<LeaderboardRankRow>().textName.DrawLocalizedText(rank.displayName, true);
                SetPlayerPic(rankRow, rank.facebookId, rank.picId, rank.playerId);

                // The "Guest" fallback only affects the subview name, e.g. "3_Guest" for row 3
                // with no name; the displayed name is drawn as given.
                string trimedName;
                if (String.IsNullOrEmpty(rank.displayName))
                {
                    trimedName = "Guest";
                }
                else
                {
                    trimedName = rank.displayName;
                }

                rankRow.GetComponent<LeaderboardRankRow>().textRank.DrawLocalizedText(rank.rank.ToString(), true);
                rankRow.GetComponent<LeaderboardRankRow>().textPoints.DrawLocalizedText(rank.eventPoints.ToString(), true);

                // Once the avatar download finishes, the row's renderers, inactive ones included,
                // are passed to the mask.
                Delegates.Action onPicDownloaded = () =>
                {
                    Renderer[] avatarRenderers = rankRow.GetComponentsInChildren<Renderer>(true);
                    mask.AddRenderers(avatarRenderers);
                };
                rankRow.GetComponent<LeaderboardRankRow>().urlToImage.onDoneDownloading += onPicDownloaded;

                euView view = rankRow.GetComponent<euView>();
                // Row i sits heightPercent times i percent of the parent's height down: with 33,
                // row 2 is at -66.
                view.anchor.offsetY.val = -heightPercent * i;
                view.anchor.offsetY.type = euSizeType.PercentParentHeight;
                SubView subView = new SubView();
                subView.view = view;
                subView.name = i + "_" + trimedName;
                euViewRow row = new euViewRow();
                row.subViews = new SubView[] { subView };
                rows[i] = row;
            }

            // All rows are added in one call, then the view is shown and the mask is rebuilt for
            // the new renderers.
            scrollView.AddSubViews(rows);
            scrollView.gameObject.SetActive(true);
            mask.Reinitialize();
        });
    }

    /// <summary>
    /// Does nothing until ShowRanks has marked a row as the player's; then redraws that row's name
    /// and picture from PlayerData.
    /// </summary>
    public void UpdateCurrentPlayerRank()
    {
        PlayerData player = PlayerData.GetPlayerData();
        if (null != currentPlayerRank && null != player)
        {
            currentPlayerRank.GetComponent<LeaderboardRankRow>().textName.DrawLocalizedText(player.playerName, true);
            SetPlayerPic(currentPlayerRank, player.facebookId, player.picId, player.userId);
            mask.Reinitialize();
        }
    }

    /// <summary>
    /// With no picId, a Facebook picture is chosen when the row has a Facebook id or belongs to the
    /// current player who has one; otherwise the default preset is used.
    /// </summary>
    private void SetPlayerPic(GameObject rank, string facebookId, string picId, string uuid)
    {
        if (string.IsNullOrEmpty(picId))
        {
            PlayerData currentPlayerData = PlayerData.GetPlayerData();
            if (!string.IsNullOrEmpty(facebookId)
                || uuid == currentPlayerData.userId && !string.IsNullOrEmpty(currentPlayerData.facebookId))
            {//Fallback 1: our pic => current player's fb, others' fb
                picId = "facebook";
            }
            else
            {//Fallback 2: our default pic
                picId = "default";
            }
        }

        // Components are fetched before the asynchronous loads so the callbacks can use them; the
        // callbacks recheck them with Unity's null test in case the row was destroyed in the
        // meantime.
        QuadRenderer quadRenderer = rank.GetComponent<LeaderboardRankRow>().urlToImage.GetComponent<QuadRenderer>();
        Renderer renderer = rank.GetComponent<LeaderboardRankRow>().urlToImage.GetComponent<Renderer>();
        QuadNode quadNode = quadRenderer.transform.GetChild(0).GetComponent<QuadNode>();

        ProfilePageData profileData = ProfilePageData.Inst;
        // Without ProfilePageData, no picture is loaded.
        if (null != profileData)
        {
            if (picId == "facebook" && !string.IsNullOrEmpty(facebookId))
            {//Load fb avatar
                // The row's url is cleared before the square profile image is loaded by Facebook
                // id.
                rank.GetComponent<LeaderboardRankRow>().urlToImage.url = null;
                string fbusPicUrl = FacebookUtil.GetProfileImgUrl(facebookId, "square");
                rank.GetComponent<LeaderboardRankRow>().urlToImage.GetTexture(fbusPicUrl, (Texture tex) => 
                {
                    if(tex == null||quadRenderer==null||renderer==null||quadNode==null)
                    {
                        TPL.Warn("Cannot get player facebook pic for leaderboard ");
                        return;
                    }
                    // A cloned material gives each row its own texture instead of sharing one.
                    Material mat = MaterialUtil.Clone(profileData.defaultLegacyMaterialForFbPic);
                    quadRenderer.material = mat;
                    renderer.sharedMaterial = mat;
                    if (mat != null)
                    {
                        quadRenderer.material.mainTexture = tex;
                        renderer.sharedMaterial.mainTexture = tex;
                    }
                    // UVs span 0 to 1, so the whole texture is shown.
                    quadNode.quads[0].uv00 = Vector2.zero;
                    quadNode.quads[0].uv01 = new Vector2(0f, 1f);
                    quadNode.quads[0].uv10 = new Vector2(1f, 0f);
                    quadNode.quads[0].uv11 = Vector2.one;
                    quadNode.dirty = true;
                });
            }
            else
            {//Load ingame preset avatar
                PortraitCollectionData.Inst.GetSpriteById(picId, (Sprite sprite) => 
                {
                    if(sprite == null||quadRenderer==null||renderer==null||quadNode==null)
                    {
                        TPL.Warn("Cannot get player ingame preset pic for leaderboard ");
                        return;
                    }
                    // The quad's corners take the sprite's UVs, so only the sprite's region of the
                    // texture is drawn.
                    quadNode.quads[0].uv00 = sprite.uv[3];
                    quadNode.quads[0].uv01 = sprite.uv[0];
                    quadNode.quads[0].uv10 = sprite.uv[1];
                    quadNode.quads[0].uv11 = sprite.uv[2];
                    Material mat = null;
                    mat = MaterialUtil.Clone(profileData.defaultLegacyMaterial);
                    // Ids containing "_gold" tint the material pale yellow.
                    if(picId.Contains("_gold"))
                    {
                        mat.SetColor("_Color", new Color(1f, 1f, 0.62f, 1f));
                    }

                    quadRenderer.material = mat;
                    renderer.sharedMaterial = mat;
                    if (mat != null)
                    {
                        quadRenderer.material.mainTexture = sprite.texture;
                        renderer.sharedMaterial.mainTexture = sprite.texture;
                    }
                    quadNode.dirty = true;
                },facebookId);
            }            
        }
    }
}
