/*
 * Describes the XML shapes of game-server replies, which XmlSerializer maps onto fields through
 * the attributes. The response classes use the root element name "response" and derive from
 * BaseServerResponse; the other classes describe nested elements.
 */
using System.Xml.Serialization;

namespace ZenriRo.MPShooter.Server
{
    /// <summary>
    /// The leaderboard position is read from the val attribute.
    /// </summary>
    public class LeaderBoardPosition
    {
        [XmlAttribute("type")]
        public string type;
        [XmlAttribute("val")]
        public int position;
        [XmlAttribute("scores")]
        public int scores;
    }

    [XmlType("response")]
    public class ServerResponseSaveFile : BaseServerResponse
    {
        [XmlElement("saved")]
        public SavedInfo savedInfo;
    }

    public class SavedInfo
    {
        [XmlAttribute("userId")]
        public string id;
    }

    [XmlType("response")]
    public class ServerResponseScores : BaseServerResponse
    {
        public class ServerScores
        {
            [XmlAttribute("type")]
            public string type;
            [XmlAttribute("val")]
            public int val;
        }

        /// <summary>
        /// Read from a scores element holding score children, each with type and val attributes.
        /// </summary>
        [XmlArray("scores")]
        [XmlArrayItem("score")]
        public ServerScores[] scores;
    }

    [XmlType("response")]
    public class ServerResponseTopScores : BaseServerResponse
    {
        public class TopEntry
        {
            [XmlAttribute("type")]
            public string type;
            [XmlAttribute("val")]
            public int val;
            [XmlAttribute("pos")]
            public int position;
            [XmlAttribute("name")]
            public string name;
            [XmlAttribute("id")]
            public string id;
        }

        /// <summary>
        /// Each score element adds pos, name and id to the type and val that ServerScores reads.
        /// </summary>
        [XmlArray("scores")]
        [XmlArrayItem("score")]
        public TopEntry[] scores;
    }

    [XmlType("response")]
    public class ServerResponseUpdateEnergy : BaseServerResponse
    {
        [XmlElement("energy")]
        public EnergyInfo energy;
    }

    /// <summary>
    /// The max attribute maps to maxEnergy and remain_seconds maps to secondsToNext.
    /// </summary>
    public class EnergyInfo
    {
        [XmlAttribute("id")]
        public string id;
        [XmlAttribute("amount")]
        public int energyAmount;
        [XmlAttribute("max")]
        public int maxEnergy;
        [XmlAttribute("remain_seconds")]
        public int secondsToNext;
    }
}
