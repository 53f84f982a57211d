/*
 * XML shapes for server replies. Each type derives from BaseServerResponse so that SendRequest can
 * read its error attribute, and it adds one child element or array whose payload is carried in
 * attributes.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace ZenriRo.MPShooter.Server
{
    #region Base

		[XmlRoot("response")]
		public class BaseServerResponse
		{
				/// <summary>
				/// SendRequest treats null or empty here as success; any other text becomes the
				/// message passed to onError.
				/// </summary>
				[XmlAttribute("error")]
				public string error;
		}

		#endregion

    #region User

	[XmlType("response")]
    public class ServerResponseCreateUser : BaseServerResponse
    {
		[XmlElement("user")]
	    public ServerUser user;
    }

	public class ServerUser
	{
		[XmlAttribute("id")]
		public string id; // in response object tag we have property id

		[XmlAttribute("name")]
		public string name;

		[XmlAttribute("region")]
		public string region;
	}

	[XmlType("response")]
    public class ServerResponseGetSaveFile : BaseServerResponse
    {
		[XmlElement("save")]
	    public SavedData savedData;
    }

	public class SavedData
	{
		[XmlAttribute("userId")]
		public string id;

		/// <summary>
		/// Kept as element text rather than as an attribute, because XML parsing normalizes
		/// newlines to spaces in attribute values.
		/// </summary>
		[XmlElement("save_data")]
		public string save_string;
	}

	[XmlType("response")]
	public class ServerResponseGetServerVersion: BaseServerResponse
	{
		[XmlElement("version")]
		public VersionInfo version;
	}

	public class VersionInfo
	{
		[XmlAttribute("versionString")]
		public string versionId;
		
		/// <summary>
		/// Stays 0 when the attribute is absent, because XmlSerializer leaves members that have no
		/// matching attribute at their initial values.
		/// </summary>
		[XmlAttribute("versionIndex")]
		public float versionIndex = 0;
	}

	[XmlType("response")]
	public class ServerResponseGetWinReward: BaseServerResponse
	{
		[XmlElement("reward")]
		public RewardInfo reward;
	}

	public class RewardInfo
	{
		[XmlAttribute("id")]
		public string userId; // in response object tag we have property id
		
		[XmlAttribute("amount")]
		public int itemsAmount = 0;

		[XmlAttribute("item")]
		public string itemId;
	}


	



	#endregion

	#region IAP

	[XmlType("response")]
	public class ServerResponseIAPValidation: BaseServerResponse
	{
		[XmlElement("iap")]
		public IapInfo iap;
	}

	public class IapInfo
	{
		[XmlAttribute("userId")]
		public string userId;
		
		[XmlAttribute("amount")]
		public int amount = 0;

		[XmlAttribute("currency")]
		public string currency;

		/// <summary>
		/// Parsed as xs:boolean, so only true, false, 1 or 0 are accepted; any other text fails the
		/// whole parse, and the reply becomes "Invalid answer".
		/// </summary>
		[XmlAttribute("valid")]
		public bool isValid = false;

		[XmlAttribute("fail_reason")]
		public string failReason;

	}

	[XmlType("response")]
	public class ServerResponseIAPValues : BaseServerResponse
	{
		/// <summary>
		/// Expects an iaps element wrapping repeated iap_entry elements; when the iaps element is
		/// absent, the array stays null.
		/// </summary>
		[XmlArray("iaps")]
		[XmlArrayItem("iap_entry")] 
		public IapEntryVal[] iapEntries;
		
		public class IapEntryVal{
			
			[XmlAttribute("bundleId")]
			public string bundleId;
			
			[XmlAttribute("amount")]
			public int amount = 0;

			[XmlAttribute("bonus")]
			public int bonus = 0;
			
			[XmlAttribute("currency")]
			public string currency;
			
			[XmlAttribute("isHit")]
			public bool isHit = false;
		}
	}

	#endregion

	#region Leaderboards

	[XmlType("response")]
	public class ServerResponseLeaderBoardPosition: BaseServerResponse
	{
		[XmlElement("position")]
		public LeaderBoardPosition position;
	}


	#endregion
       
}
