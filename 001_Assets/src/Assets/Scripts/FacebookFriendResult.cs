/*
 * Data shape for a Facebook friends list: each friend has an id, a name and a picture whose data
 * holds the image URL and a silhouette flag.
 */
using System;
using UnityEngine;

public class FacebookFriendResult {
    public FacebookFriendModel[] data;

    [Serializable]
    public class FacebookFriendModel {
        public string id;
        public string name;

        public Picture picture;

        [Serializable]
        public class Picture {
            public PictureData data;

            [Serializable]
            public class PictureData {
                public bool is_silhouette;
                public string url;
            }
        }
    }
}
