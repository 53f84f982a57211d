/*
 * Stores the player's progress as XML in PlayerPrefs together with a hash over a fixed prefix plus
 * the text. On load, the stored text is accepted only when its hash matches. SaveUserData
 * serializes a UserSaveData and hands the string to SaveDataString, which computes the signature
 * and writes both keys. LoadUserData reads both keys back and returns the given default when
 * either key is missing or the signature differs. ParseDataString parses any given string with no
 * signature check.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace ZenriRo.MPShooter
{
    public static class SaveManager
    {

        private const string _dataKey = "userData";
        private const string _signKey = "dsign";

        /// <summary>
        /// Increments dataVersion on the passed object before writing, so each save carries a
        /// higher version, and returns the XML that was stored. The empty namespace mapping keeps
        /// xmlns attributes off the root element.
        /// </summary>
        public static string SaveUserData(UserSaveData data)
        {
            string res = string.Empty;
            data.dataVersion++;
            using (StringWriter writer = new StringWriter())
            {
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                XmlSerializer serializer = new XmlSerializer(typeof(UserSaveData));
                serializer.Serialize(writer, data, ns);
                res = writer.ToString();
                SaveDataString(res);
            }
            return res;
        }

        //Save raw
        public static string SaveDataString(string dataString)
        {
            string sign = CalcSign(dataString);

            PlayerPrefs.SetString(_dataKey, dataString);
            PlayerPrefs.SetString(_signKey, sign);
            return sign;
        }

        /// <summary>
        /// When nothing is stored or the signature fails, returns the defaultData object itself
        /// rather than a copy; otherwise returns a newly deserialized object.
        /// </summary>
        public static UserSaveData LoadUserData(UserSaveData defaultData)
        {
            UserSaveData res = defaultData;
            string dataString = PlayerPrefs.GetString(_dataKey, null);
            string signString = PlayerPrefs.GetString(_signKey, null);
            if (IsTextValid(dataString, signString))
            {
                using (StringReader reader = new StringReader(dataString))
                using (XmlReader xmlReader = XmlReader.Create(reader, CreateSafeReaderSettings()))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UserSaveData));
                    res = (UserSaveData)serializer.Deserialize(xmlReader);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns null for null or empty input; malformed XML makes Deserialize throw.
        /// </summary>
        public static UserSaveData ParseDataString(string dataString)
        {
            UserSaveData res = null;
            if (!string.IsNullOrEmpty(dataString))
            {
                using (StringReader reader = new StringReader(dataString))
                using (XmlReader xmlReader = XmlReader.Create(reader, CreateSafeReaderSettings()))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UserSaveData));
                    res = (UserSaveData)serializer.Deserialize(xmlReader);
                }
            }
            return res;
        }

        /// <summary>
        /// DTD processing is prohibited and no resolver is set, so the reader neither processes
        /// DTDs nor resolves external resources.
        /// </summary>
        private static XmlReaderSettings CreateSafeReaderSettings()
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.ProhibitDtd = true;
            readerSettings.XmlResolver = null;
            return readerSettings;
        }

        public static void DeleteUserData()
        {
            PlayerPrefs.DeleteKey(_dataKey);
            PlayerPrefs.DeleteKey(_signKey);
        }

        /// <summary>
        /// Computes SHA-1 over the UTF-8 bytes of a fixed prefix followed by the text. Each byte is
        /// appended as uppercase hex with no zero padding, so 0x0A becomes "A" and the result can
        /// be shorter than 40 characters. IsTextValid compares against exactly this form.
        /// </summary>
        public static string CalcSign(string dataString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] dataByteArray = encoding.GetBytes(GetABCD() + dataString);
            SHA1 sha = new SHA1CryptoServiceProvider();
            byte[] sha1Hash = sha.ComputeHash(dataByteArray);

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < sha1Hash.Length; i++)
            {
                sb.Append(sha1Hash[i].ToString("X"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the prefix from four parts. Changing any part changes every signature, so
        /// existing saves would fail validation.
        /// </summary>
        private static string GetABCD()
        { return GetA() + GetB() + GetC() + GetD(); }
        private static string GetA()
        { return "x" + "btr"; }
        private static string GetB()
        { return "u" + "lnt"; }
        private static string GetC()
        { return "A" + "56" + "g"; }
        private static string GetD()
        { return "[]" + ";09"; }

        /// <summary>
        /// Missing or empty data or signature counts as invalid without any hashing; a mismatch is
        /// logged as a warning.
        /// </summary>
        public static bool IsTextValid(string dataString, string signString)
        {
            if (string.IsNullOrEmpty(dataString) || string.IsNullOrEmpty(signString))
                return false;

            if (CalcSign(dataString) == signString)
                return true;
            Debug.LogWarning("IsTextValid sign mismatch");
            return false;
        }

    }

    /// <summary>
    /// The root element is "data". The short attribute names are the stored format, so renaming one
    /// makes existing saves load that field with its default value.
    /// </summary>
    [XmlType("data")]
    public class UserSaveData
    {
        /// <summary>
        /// XmlSerializer needs the parameterless constructor below to create items while reading.
        /// </summary>
        public class InventoryItem
        {
            [XmlAttribute("c")]
            public int count;
            [XmlAttribute("i")]
            public string id = string.Empty;

            public InventoryItem(string id, int count)
            {
                this.id = id;
                this.count = count;
            }
            public InventoryItem()
            {
                this.id = string.Empty;
                this.count = 0;
            }
        }

        [XmlAttribute("dver")]
        public long dataVersion;
        [XmlAttribute("sTS")]
        public long saveTimestamp;

        [XmlAttribute("n")]
        public string name = string.Empty;
        /// <summary>
        /// XmlSerializer keeps field initializers for attributes missing from the XML, so a save
        /// without lvl loads with level 1.
        /// </summary>
        [XmlAttribute("lvl")]
        public int level = 1;
        [XmlAttribute("xp")]
        public int xp;
        [XmlAttribute("sc")]
        public int sc;
        [XmlAttribute("hc")]
        public int hc;
        [XmlAttribute("energy")]
        public int energy;
        [XmlAttribute("ecTS")]
        public int energyConsumeTimestamp;
        /// <summary>
        /// Serialized as an inv element holding one im element per item.
        /// </summary>
        [XmlArray("inv")]
        [XmlArrayItem("im")]
        public InventoryItem[] inventory;
        [XmlAttribute("selW")]
        public string selectedWeaponId = string.Empty;
        [XmlAttribute("selA")]
        public string selectedAbilityId = string.Empty;
        [XmlAttribute("selH")]
        public string selectedHatId = string.Empty;
    }
}
