using System;
using System.Collections.Generic;
using System.IO;
using Raltero.Utils.Json;
using Raltero.Utils.Xml;
using Xunit;

namespace Game.Tests
{
    public class UtilsJsonXmlTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "utils-jx-" + Guid.NewGuid().ToString("N"));

        public UtilsJsonXmlTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        class Record : IJsonSerialization
        {
            public string Name;
            public long Score;
            public Dictionary<string, object> Serialize() { return new Dictionary<string, object> { { "name", Name }, { "score", Score } }; }
            public void Deserialize(Dictionary<string, object> values) { Name = (string)values["name"]; Score = (long)values["score"]; }
        }

        enum Platform { IOS, Android }

        [Fact]
        public void JsonEncoderRoundTripsThroughTextAndFile()
        {
            var data = new Dictionary<string, object>
            {
                { "title", "Tri\"Peaks" },
                { "level", 12 },
                { "rate", 0.5 },
                { "on", true },
                { "record", JsonEncoder.JsonEncode(new Record { Name = "ann", Score = 42 }) },
                { "list", new List<object> { 1, "two" } },
            };
            string path = Path.Combine(folder, "data.json");

            var back = JsonEncoder.Deserialize(JsonEncoder.Serialize(data));
            JsonEncoder.SerializeToFile(data, path);
            var fromFile = JsonEncoder.ParseFile(path);
            var record = JsonEncoder.Deserialize<Record>((Dictionary<string, object>)back["record"]);

            Assert.Equal("Tri\"Peaks", back["title"]);
            Assert.Equal(12L, back["level"]);
            Assert.Equal(0.5, back["rate"]);
            Assert.Equal(true, back["on"]);
            Assert.Equal(new List<object> { 1L, "two" }, back["list"]);
            Assert.Equal("ann", record.Name);
            Assert.Equal(42L, record.Score);
            Assert.Equal(back, fromFile);
            Assert.Throws<ArgumentException>(() => JsonEncoder.Deserialize<Platform>(new Dictionary<string, object>()));
        }

        [Fact]
        public void XmlParserReadsAManifestIntoNodes()
        {
            string path = Path.Combine(folder, "manifest.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\"?>\n<!-- app manifest -->\n" +
                "<manifest appId=\"tripeaks\" appVersion=\"1.2.3\">\n" +
                "  <gameTitle name=\"solitaire\">\n" +
                "    <game gameId=\"tp\" enabled=\"false\" fileSize=\"1024\" startDate=\"2013-05-01T00:00:00Z\">\n" +
                "      <profile platform=\"android\" aspectRatio=\"150\" rank=\"0.75\"/>\n" +
                "      <Extensions><Properties>hello <![CDATA[world]]></Properties></Extensions>\n" +
                "    </game>\n" +
                "    <game gameId=\"tp2\"/>\n" +
                "  </gameTitle>\n" +
                "</manifest>");

            XmlNode root = XmlParser.ParseFile(path).RootNode;
            XmlNode title = new List<XmlNode>(root.GetChildren("gameTitle"))[0];
            var games = new List<XmlNode>(title.GetChildren("game"));
            XmlNode profile = new List<XmlNode>(games[0].GetChildren("profile"))[0];

            Assert.Equal("manifest", root.Name);
            Assert.Equal("tripeaks", root.GetAttributeAsString("appId"));
            Assert.Equal(new Version(1, 2, 3), root.GetAttributeAsVersion("appVersion", null));
            Assert.Equal(2, games.Count);
            Assert.False(games[0].GetAttributeAsBool("enabled", true));
            Assert.True(games[1].GetAttributeAsBool("enabled", true));          // absent: the default
            Assert.Equal(1024UL, games[0].GetAttributeAsUInt64("fileSize", 0));
            Assert.Equal(new DateTime(2013, 5, 1, 0, 0, 0, DateTimeKind.Utc), games[0].GetAttributeAsDateTime("startDate", DateTime.MinValue));
            Assert.Equal(DateTime.MaxValue, games[1].GetAttributeAsDateTime("endDate", DateTime.MaxValue));
            Assert.Equal(Platform.Android, profile.GetAttributeAsEnum<Platform?>("platform"));
            Assert.Null(profile.GetAttributeAsEnum<Platform?>("resolution"));
            Assert.Equal(150, profile.GetAttributeAsInt32("aspectRatio", 0));
            Assert.Null(profile.GetAttributeAsInt32("missing"));
            Assert.Equal(0.75f, profile.GetAttributeAsFloat("rank"));
            Assert.IsType<XmlAttribute>(profile["@platform"]);
            Assert.Null(profile["@model"]);
            Assert.True(games[0]["Extensions"].HasChildren);
            Assert.Equal("hello world", games[0]["Extensions"]["Properties"].Value);
            Assert.False(games[1].HasChildren);
        }

        [Fact]
        public void XmlNodeBuiltInCodeReadsBackAsParsed()
        {
            var node = new XmlNode("manifest", new Dictionary<string, object> { { "appId", "tripeaks" }, { "appVersion", new Version(2, 0) } });
            node.AddAttribute("platform", Platform.IOS);
            node.AddChild(new XmlNode("gameTitle", string.Empty));

            Assert.Equal(new Version(2, 0), node.GetAttributeAsVersion("appVersion", null));
            Assert.Equal(Platform.IOS, node.GetAttributeAsEnum("platform", Platform.Android));
            Assert.True(((XmlNode)node.GetAttribute("platform")) is XmlAttribute);
            Assert.Single(node.GetChildren("gameTitle"));
        }
    }
}
