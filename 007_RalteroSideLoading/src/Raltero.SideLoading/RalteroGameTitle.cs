/*
 * Groups the versions of one game title, keyed by VersionId. It reads and writes them as a
 * 'gameTitle' element whose 'game' children are parsed by RalteroGame.FromXml.
 */
namespace Raltero.SideLoading
{
    using System.Collections.Generic;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Xml;

    public class RalteroGameTitle : IGameTitle
    {
        public RalteroGameTitle(string name)
        {
            Name = name;
        }


        public string Name { get; private set; }

        public IEnumerable<IGameDescriptor> GameVersions
        {
            get { return InternalGameVersions.Values; }
        }

        /// <summary>
        /// Returns null for an unknown version id instead of throwing; a null id makes the
        /// dictionary lookup throw.
        /// </summary>
        public IGameDescriptor this[string versionId]
        {
            get
            {
                IGameDescriptor game;
                InternalGameVersions.TryGetValue(versionId, out game);
                return game;
            }
        }

        public void AddGameVersion(IGameDescriptor game)
        {
            // Dictionary.Add throws when two versions share a VersionId and rejects a null key, so
            // every version needs a distinct, non-null id.
            InternalGameVersions.Add(game.VersionId, game);
        }

        private Dictionary<string, IGameDescriptor> InternalGameVersions
        {
            get
            {
                if (gameVersions == null)
                {
                    gameVersions = new Dictionary<string, IGameDescriptor>();
                }

                return gameVersions;
            }
        }

        public static object FromXml(XmlNode manifestNode)
        {
            Validation.CheckNotNull(manifestNode, "manifestNode");

            string gameId = manifestNode.GetAttributeAsString("name");

            var gameTitle = new RalteroGameTitle(gameId);

            foreach(var gameNode in manifestNode.GetChildren("game"))
            {
                gameTitle.AddGameVersion(RalteroGame.FromXml(gameNode) as RalteroGame);
            }

            return gameTitle;
        }

        public XmlNode ToXml()
        {
            XmlNode xmlNode = new XmlNode("gameTitle", new Dictionary<string, object> { { "name", Name } });

            // The foreach casts each stored version to RalteroGame, so only RalteroGame versions
            // can be written.
            foreach (RalteroGame game in GameVersions)
            {
                xmlNode.AddChild(game.ToXml());
            }

            return xmlNode;
        }

        private Dictionary<string, IGameDescriptor> gameVersions;
    }
}
