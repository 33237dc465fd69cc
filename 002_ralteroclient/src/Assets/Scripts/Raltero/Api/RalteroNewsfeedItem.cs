namespace Raltero.Api
{
    /// <summary>
    /// Represents a single news item from the RALTERO newfeed.
    /// </summary>
    public class RalteroNewsfeedItem
    {
        /// <summary>
        /// Constructors a new RalteroNewsfeedItem from the given information
        /// </summary>
        /// <param name="title">The title of the newsfeed item</param>
        /// <param name="link">The link to the newsfeed item</param>
        public RalteroNewsfeedItem(string title, string link)
        {
			Raltero.Utils.Validation.CheckString(title, "title");
			Raltero.Utils.Validation.CheckNotNull(link, "link");
            Title = title;
            Link = link;
        }

		/// <summary>
		/// Gets the title of the newsfeed item
		/// </summary>
        public string Title { get; private set; }

		/// <summary>
		/// Gets the link to the newsfeed item
		/// </summary>
		public string Link { get; private set; }
    }
}
