/*
 * Holds an app manifest: an app id, a version and game titles. Titles are kept both in a
 * case-insensitive map by name and in a list that keeps add order. FromXml builds one from a
 * manifest node and its gameTitle children, adding each through AddGameTitle. ToXml writes the
 * same attributes and the titles back in that same order. Lookups go through the indexer, and
 * Games hands out a copy of the ordered list.
 */
using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils.Xml;
using Raltero.Utils.Net;
using Raltero.Utils;

namespace Raltero.SideLoading
{
	public class TriPeaksRalteroAppManifest : IRalteroManifest<IGameTitle>
	{
		private Dictionary<string, IGameTitle> games;
		private IList<IGameTitle> orderedGames;

		public TriPeaksRalteroAppManifest(string appId, Version version)
		{
			Validation.CheckString(appId, "appId");
			Validation.CheckNotNull(version, "version");

			AppId = appId;
			AppVersion = version;
		}

		public string AppId
		{
			get;
			private set;
		}

		public Version AppVersion
		{
			get;
			private set;
		}

		public string Md5 
		{
			get;
			protected internal set;
		}

		private Dictionary<string, IGameTitle> InternalGames
		{
			get
			{
				if (games == null)
				{
					// Keys ignore case, so ids "Solo" and "solo" find the same title.
					games = new Dictionary<string, IGameTitle>(StringComparer.InvariantCultureIgnoreCase);
				}

				return games;
			}
		}

		private IList<IGameTitle> InternalOrderedGames
		{
			get
			{
				if (orderedGames == null)
				{
					orderedGames = new List<IGameTitle>();
				}

				return orderedGames;
			}
		}

		public IEnumerable<IGameTitle> Games
		{
			get
			{
				// A copy, so callers can't change the manifest's own list.
				return new List<IGameTitle>(InternalOrderedGames);
			}
		}

		public IGameTitle this[string gameId]
		{
			get
			{
				IGameTitle gameData;

				// Try to get the GameTitle from this private map
				InternalGames.TryGetValue(gameId, out gameData);
				// Null when no title has that id.
				return gameData;
			}
		}

		public void AddGameTitle(RalteroGameTitle ralteroGameTitle)
		{
			Validation.CheckNotNull(ralteroGameTitle, "ralteroGameTitle");
			// Dictionary.Add throws on a duplicate name (ignoring case) before the title reaches
			// the ordered list, so the two collections stay in step.
			InternalGames.Add(ralteroGameTitle.Name, ralteroGameTitle);

			// Add this GameData to the ordered collection
			InternalOrderedGames.Add(ralteroGameTitle);
		}

        public static object FromXml(XmlNode manifestNode)
		{
			Validation.CheckNotNull(manifestNode, "manifestNode");
			string appId = manifestNode.GetAttributeAsString("appId");
			System.Version version = manifestNode.GetAttributeAsVersion("appVersion", null);

			TriPeaksRalteroAppManifest manifest = new TriPeaksRalteroAppManifest(appId, version);

			foreach (XmlNode gameTitleNode in manifestNode.GetChildren("gameTitle"))
			{
				RalteroGameTitle gameDataItem = RalteroGameTitle.FromXml(gameTitleNode) as RalteroGameTitle;

				manifest.AddGameTitle(gameDataItem);
			}

			return manifest;
		}

		public XmlNode ToXml()
		{
			XmlNode xmlNode = new XmlNode("manifest", new Dictionary<string, object> {
				{ "appId", AppId },
				{ "appVersion", AppVersion }
			});

			foreach (RalteroGameTitle game in InternalOrderedGames)
			{
				xmlNode.AddChild(game.ToXml());
			}

			return xmlNode;
		}
	}
}
