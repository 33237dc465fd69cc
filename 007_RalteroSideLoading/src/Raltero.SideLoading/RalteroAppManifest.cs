namespace Raltero.SideLoading
{
    using System;
    using System.Collections.Generic;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Xml;
    
    /// <summary>
    /// An instance of this class represents the parsing of the game manifest XML content from the server
    /// </summary>
    public class RalteroAppManifest : IRalteroManifest<IGameTitle>
    {
        /// <summary>
        /// A map of game titles to nice name, useful for looking up via game name
        /// </summary>
        private Dictionary<string, IGameTitle> games;

        /// <summary>
        /// List of game titles representing the same set as games, but ordered as they came off the wire
        /// </summary>
        private IList<IGameTitle> orderedGames;

        /// <summary>
        /// Initializes a new instance of the <see cref="RalteroAppManifest"/> class, used internally to create this instance
        /// </summary>
        /// <param name="appId">the unique app identifier</param>
        /// <param name="version">app version specific to this app id</param>
        public RalteroAppManifest(string appId, Version version)
        {
            Validation.CheckString(appId, "appId");
            Validation.CheckNotNull(version, "version");

            this.AppId = appId;
            this.AppVersion = version;
        }

        /// <summary>
        /// Gets app identifier that uniquely shares a set of games associated with this instance
        /// </summary>
        public string AppId { get; private set; }

        /// <summary>
        /// Gets version of app that ties games together such that content can evolve divergently
        /// and each app can have it's own set of content, however small or large.
        /// </summary>
        public Version AppVersion { get; private set; }

        /// <summary>
        /// Gets hash that can support determining if the content pointed to by the parent object is stale or not.
        /// </summary>
        public string Md5 { get; protected internal set; }

        /// <summary>
        /// Gets member accessor to lazy initialized member
        /// </summary>
        private Dictionary<string, IGameTitle> InternalGames
        {
            get
            {
                if (this.games == null)
                {
                    this.games = new Dictionary<string, IGameTitle>(StringComparer.InvariantCultureIgnoreCase);
                }

                return this.games;
            }
        }

        /// <summary>
        /// Gets member accessor to lazy initialized member
        /// </summary>
        private IList<IGameTitle> InternalOrderedGames
        {
            get
            {
                if (this.orderedGames == null)
                {
                    this.orderedGames = new List<IGameTitle>();
                }

                return this.orderedGames;
            }
        }

        /// <summary>
        /// Gets a copy of the game titles in the order they were added
        /// </summary>
        public IEnumerable<IGameTitle> Games
        {
            get
            {
                return new List<IGameTitle>(this.InternalOrderedGames);
            }
        }

        /// <summary>
        /// Gets GameTitle by gameId
        /// </summary>
        /// <param name="gameId">The id of the game title to retrieve</param>
        /// <returns>The GameTitle object if found, otherwise null</returns>
        public IGameTitle this[string gameId]
        {
            get
            {
                IGameTitle result;
                this.InternalGames.TryGetValue(gameId, out result);

                return result;
            }
        }
        
        /// <summary>
        /// Add a game title to the collection of games for this object.  THis method is used internally.
        /// </summary>
        /// <param name="ralteroGameTitle">The game title to add to collection</param>
        public void AddGameTitle(RalteroGameTitle ralteroGameTitle)
        {
            Validation.CheckNotNull(ralteroGameTitle, "ralteroGameTitle");

            this.InternalGames.Add(ralteroGameTitle.Name, ralteroGameTitle);
            this.InternalOrderedGames.Add(ralteroGameTitle);
        }

        /// <summary>
        /// Parse a XmlNode instance into the respective subclass.
        /// </summary>
        /// <param name="manifestNode">The root grouping node in XML</param>
        /// <returns>An instance populated from XML content</returns>
        public static object FromXml(XmlNode manifestNode)
        {
            Validation.CheckNotNull(manifestNode, "manifestNode");

            var appId = manifestNode.GetAttributeAsString("appId");
            var appVersion = manifestNode.GetAttributeAsVersion("appVersion", null);

            var ralteroAppManifest = new RalteroAppManifest(appId, appVersion);
            foreach (XmlNode gameTitleNode in manifestNode.GetChildren("gameTitle"))
            {
                var ralteroGameTitle = RalteroGameTitle.FromXml(gameTitleNode) as RalteroGameTitle;
                ralteroAppManifest.AddGameTitle(ralteroGameTitle);
            }

            return ralteroAppManifest;
        }
    }
}
