/*
 * Turns a list of raw dictionaries into newsfeed items, each with a title and link, and exposes
 * them by index, enumeration and count.
 */
using System.Collections;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network {
    public class RalteroNewsfeed : IRalteroNewsfeed {
        private IList<RalteroNewsfeedItem> items;

        public RalteroNewsfeed(IList<object> newsFeedItems) {
            Validation.CheckNotNull(newsFeedItems, "newsFeedItems");

            items = new List<RalteroNewsfeedItem>();

            // Each element is cast to Dictionary<string, object>, so any other element type
            // throws. A missing "title" or "link" key throws, while a non-string value becomes
            // null.
            foreach (Dictionary<string, object> item in newsFeedItems) {
                items.Add(new RalteroNewsfeedItem(item["title"] as string, item["link"] as string)); 
            }
        }

        public RalteroNewsfeedItem this [int index]  {
            get {
                return items[index];
            }
        }

        public IEnumerator<RalteroNewsfeedItem> GetEnumerator() {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        public int Count { 
            get {
                return items.Count;
            }
        }
    }
}
