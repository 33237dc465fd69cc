/*
 * Pairs a club with its perks and the friend records linked to it.
 */
using UnityEngine;
using Ixviro;


public class FriendsClubModel : GAEMetaDataModel {
    public ClubModel club;
    public string[] friendFBIds;
    public ClubPerksModel perks;
    public FacebookFriendResult.FacebookFriendModel[] friends;
}
