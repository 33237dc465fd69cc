using UnityEngine;
using Ixviro;

using Wellezo.Core.JsonWrapper;

public class FriendsClubModel : GAEMetaDataModel {
    public ClubModel club;
    public string[] friendFBIds;
    public ClubPerksModel perks;
    public FacebookFriendResult.FacebookFriendModel[] friends;
}
