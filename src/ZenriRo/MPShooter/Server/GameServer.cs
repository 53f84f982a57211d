/*
 * Client for a PHP backend. Each public call builds a WWWForm, adds a SHA-1 signature over some of
 * its fields, and hands off to SendRequest. SendRequest posts to the build's base path plus the
 * method name and ".php", then deserializes the XML reply into the matching BaseServerResponse
 * subtype. The stored userId is the shared state: SignUp writes it to PlayerPrefs. Every call
 * except SignUp, GetServerVersion and GetIAPValues first runs CheckSigned, which stops the call
 * while the userId is empty. All callbacks arrive later, from a coroutine on a per-request
 * GameObject.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using ZenriRo;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ZenriRo.MPShooter.Server
{
    public class GameServer
	{
		static string _devServerPath = "http://dev.gameserver.example/server/mpshooter/dev/"; // test path
		static string _releaseServerPath = "http://dev.gameserver.example/server/mpshooter/release/"; // release path

		/// <summary>
		/// The two keys are added as integers, and the decimal text of the sum prefixes every
		/// string passed to Sign, so changing either key changes every signature sent.
		/// </summary>
		static int _key1 = 12000; // just to validate messages - not real sign
		static int _key2 = 345;  // we need check only server sign, not user

		// properties

		public static string userId
		{
			// Returns an empty string when nothing is stored, so isSignedIn reads false until a
			// SignUp has succeeded.
			get { 
				var userIdKey = "Game_Server_userId";
				var savedUserId = string.Empty;
				if (PlayerPrefs.HasKey (userIdKey))
				savedUserId = PlayerPrefs.GetString (userIdKey);
				return  savedUserId;
			}
			// Save writes PlayerPrefs to disk immediately instead of waiting for the application
			// to quit.
			set {
				var userIdKey = "Game_Server_userId";
				PlayerPrefs.SetString (userIdKey, value);
				PlayerPrefs.Save ();
			}
		}

		public static bool isSignedIn
		{
			get {
				if (string.IsNullOrEmpty (userId))
					return false;
				return true;
			}
		}

		// common functions

		public static void SignUp (string name, string login, string password, string region, Action<ServerResponseCreateUser> onSuccess = null, Action<string> onError = null)
		{
			// The name is cleaned before signing, so the signature covers exactly the name that is
			// posted; the region is posted but is not part of the signature.
			name = FixName (name);
			var sign = Sign (name + login + password); // productSign = sign(param1 + param2 + param3 + ... + serverKey1);

			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("name", name);
			form.AddField ("login", login);
			form.AddField ("password", password);
			form.AddField ("region", region);

			// Stores the new id before the caller's callback runs, so code inside onSuccess can
			// already make signed calls.
			Action<ServerResponseCreateUser> successAction = result => {
				userId = result.user.id;
				if (onSuccess != null)
					onSuccess (result);
			};

			SendRequest<ServerResponseCreateUser> ("CreateUser", form, successAction, onError);
		}

		/// <summary>
		/// Reuses the create-user response type; nothing in the reply updates the stored userId.
		/// </summary>
		public static void Rename (string name, Action<ServerResponseCreateUser> onSuccess = null, Action<string> onError = null)
		{
			if (!CheckSigned ("Rename", onError))
				return;

			name = FixName (name);
			var sign = Sign (name + userId.ToString ()); // productSign = sign(param1 + param2 + param3 + ... + serverKey1);

			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("name", name);
			form.AddField ("userId", userId);
			SendRequest<ServerResponseCreateUser> ("RenameUser", form, onSuccess, onError);
		}

		/// <summary>
		/// Turns spaces into underscores and strips quotes, backslashes, tabs, newlines, slashes
		/// and angle brackets. Only a name made entirely of stripped characters ends up empty:
		/// "&lt;&gt;" becomes "" and is replaced by "Player_" plus an integer from 100 to 998,
		/// because Random.Range with ints excludes its upper bound.
		/// </summary>
		static string FixName (string name)
		{
			name = name.Replace (" ", "_");
			name = name.Replace ("\"", string.Empty);
			name = name.Replace ("'", string.Empty);
			name = name.Replace ("\\", string.Empty);
			name = name.Replace ("\t", string.Empty);
			name = name.Replace ("\n", string.Empty);
			name = name.Replace ("/", string.Empty);
			name = name.Replace (">", string.Empty);
			name = name.Replace ("<", string.Empty);
			if (string.IsNullOrEmpty (name))
				name = "Player_" + UnityEngine.Random.Range (100, 999);
			return name;
		}

		public static void GetServerVersion (Action<ServerResponseGetServerVersion> onSuccess, Action<string> onError)
		{
			// Passes no form, so ServerHTTPRequest sends a plain GET; this call needs neither a
			// signature nor a sign-in.
			SendRequest<ServerResponseGetServerVersion>("GetServerVersion", null, onSuccess, onError);
		}

		public static void SubmitSave (string xml, Action<ServerResponseSaveFile> onSuccess = null, Action<string> onError = null)
		{
			if (!CheckSigned ("SubmitSave", onError))
				return;

			// The whole XML text is signed together with the userId, so any change to the save
			// text gives a different signature.
			var sign = Sign (xml + userId.ToString ());

			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("file", xml);
			form.AddField ("userId", userId);
			SendRequest<ServerResponseSaveFile>("SubmitSaveFile", form, onSuccess, onError);
		}

		public static void GetSave (Action<ServerResponseGetSaveFile> onSuccess = null, Action<string> onError = null)
		{
			if (!CheckSigned ("GetSave", onError))
				return;;

			// Only the userId is signed here; GetWinReward signs the same string.
			var sign = Sign (userId.ToString ());
			
			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("userId", userId);
			SendRequest<ServerResponseGetSaveFile>("GetSaveFile", form, onSuccess, onError);		
		}

		public static void UpdateEnergy (int spendAmount, Action<ServerResponseUpdateEnergy> onSuccess, Action<string> onError)
		{
			if (!CheckSigned ("UpdateEnergy", onError))
				return;

			// The concatenation order differs between methods (userId first here, scores first in
			// SubmitScores), so each must be kept exactly as written.
			var sign = Sign (userId.ToString () + spendAmount);
			
			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("userId", userId);
			form.AddField ("spend", spendAmount);
			SendRequest<ServerResponseUpdateEnergy>("UpdateEnergyResource", form, onSuccess, onError);
		}

		public static void GetWinReward (Action<ServerResponseGetWinReward > onSuccess = null, Action<string> onError = null)
		{
			if (!CheckSigned ("GetWinReward", onError))
				return;
			
			var sign = Sign (userId.ToString ());
			
			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("userId", userId);
			SendRequest<ServerResponseGetWinReward>("GetWinReward", form, onSuccess, onError);
		}

		public static void SubmitScores (int scores, Action<ServerResponseScores> onSuccess = null, Action<string> onError = null)
		{

			if (!CheckSigned ("SubmitScores", onError))
				return;

			var sign = Sign (scores.ToString() + userId.ToString());

			var form = new WWWForm ();
			form.AddField ("userId", userId);
			form.AddField ("scores", scores);
			form.AddField ("sign", sign);

			SendRequest<ServerResponseScores> ("SubmitScores", form, onSuccess, onError);
		}


		public static void GetPositionInLeaderBoard(string type, Action<ServerResponseLeaderBoardPosition> onSuccess, Action<string> onError)
		{
			if (!CheckSigned ("GetPositionInLeaderBoard", onError))
				return;
			
			// Position and top-score requests sign the same type-plus-userId string and differ
			// only in the server method they call.
			var sign = Sign (type + userId.ToString());
			
			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("userId", userId);
			form.AddField ("type", type);
			
			SendRequest<ServerResponseLeaderBoardPosition> ("GetPositionInLeaderboard", form, onSuccess, onError);
		}

		public static void GetTopInLeaderBoard (string type, Action<ServerResponseTopScores> onSuccess, Action<string> onError)
		{
			if (!CheckSigned ("GetTopInLeaderBoard", onError))
				return;
			
			var sign = Sign (type + userId.ToString());
			
			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("userId", userId);
			form.AddField ("type", type);
			SendRequest<ServerResponseTopScores> ("GetScores", form, onSuccess, onError);
		}

		// IAP part

		public static void ValidateIAP (string bundleId, string sandbox, string reciept, Action<ServerResponseIAPValidation> onSuccess = null, Action<string> onError = null)
		{
			if (!CheckSigned ("ValidateIAP", onError))
				return;

			// The same platform value is sent on every build.
			var platform = "ANDROID";

			var sign = Sign (userId.ToString() + bundleId + sandbox); // if client sign would differ from server sign - error will return.

			var form = new WWWForm ();
			form.AddField ("userId", userId);
			// The receipt is posted but is not covered by the signature.
			form.AddField ("receipt", reciept);
			form.AddField ("sign", sign);
			form.AddField ("bundleId", bundleId);
			form.AddField ("sandbox", sandbox);
			form.AddField ("platform", platform);

			SendRequest<ServerResponseIAPValidation> ("IAP_Validate", form, onSuccess, onError);
		}

		public static void GetIAPValues(Action<ServerResponseIAPValues> onSuccess = null, Action<string> onError = null)
		{
			// Works without a sign-in: the signature covers only this fixed key, so it is
			// identical on every device.
			var key = "IAPValues";
			var sign = Sign (key);
			
			var form = new WWWForm ();
			form.AddField ("sign", sign);
			form.AddField ("key", key);
			SendRequest<ServerResponseIAPValues> ("GetIAPValues", form, onSuccess, onError);
		}

		// private


		static string GetServerPath(){
												// Development builds and the editor use the dev
												// path; release player builds use the release path.
												if(Debug.isDebugBuild)
												return _devServerPath;
												else
												return _releaseServerPath;
										}

		/// <summary>
		/// Hashes the key-sum text followed by param with SHA-1 over its UTF-8 bytes and returns 40
		/// lowercase hex characters, two per byte, so the byte 0x0A becomes "0a".
		/// </summary>
		static string Sign(string param){

			var key1 = (_key1 + _key2).ToString();
			var input = key1 + param;
			var sha1 = new SHA1Managed ();
			var hash = string.Empty;

			//hash
			byte[] inputBytes = Encoding.UTF8.GetBytes (input);
			byte[] hashBytes = sha1.ComputeHash (inputBytes);
			
			foreach (byte b in hashBytes)
			{
				hash += string.Format ("{0:x2}", b);
			}

			return hash;
		}

		/// <summary>
		/// Returns default(T), which is null for these response classes, when the text is not valid
		/// XML for T; SendRequest then reports "Invalid answer".
		/// </summary>
		static T DesirializeXml<T>(string xml)
		{
			try {
				var serializer = new XmlSerializer (typeof(T));
				return (T)serializer.Deserialize (new StringReader (xml));
			} catch (Exception e) {
				Debug.LogException (e);
				return default(T);
			}
		}

		static void SendRequest<T>(string serverMethodName, WWWForm paramForm, Action<T> onSuccess, Action<string> onError) where T : BaseServerResponse
		{
							// For example, "GetSaveFile" on a release build posts to the release
							// path followed by GetSaveFile.php.
							var url = GetServerPath () + serverMethodName + ".php"; // productUrl = serverUrl + serverMethodName.php;
							            
						// Each call gets its own request component, so overlapping requests never
						// share callbacks.
						var request = ServerHTTPRequest.CreateNewRequest();
										if (Debug.isDebugBuild) {
										if (paramForm != null)
											Debug.Log (string.Format ("Send to server:  {0}\n data: {1}",url,System.Text.Encoding.UTF8.GetString(paramForm.data)));
										else
											Debug.Log (string.Format ("Send to server:  {0}\n" ,url));
										}

						// Transport failures go straight from ServerHTTPRequest to onError with
						// the WWW error text; only a delivered body reaches this parse step.
						request.StartPostRequest (url, paramForm, (text) => {
										if (Debug.isDebugBuild)
						Debug.Log(serverMethodName + " result = " + text);
										var obj = DesirializeXml<T>(text);
										// A missing error attribute deserializes as null, so a
										// parsed reply without one counts as success.
										var serverError = obj != null ? obj.error : "Invalid answer";
										if (string.IsNullOrEmpty(serverError))
										{
						if(onSuccess != null)
							onSuccess.Invoke(obj);
										}
										else
										{
						Debug.LogError(serverMethodName + "error = " + serverError);
						if(onError != null)
							onError.Invoke(serverError);
										}
									
										}, onError);    
		}

		/// <summary>
		/// Logs the failure, reports "SignUp required" to onError, and returns false so the caller
		/// sends nothing.
		/// </summary>
		static bool CheckSigned(string funcName, Action<string> onError)
		{
			if (!isSignedIn) {
				Debug.LogError(funcName + " error = " + "SignUp required");
				if(onError != null)
					onError.Invoke("SignUp required");
				return false;
			}
			return true;
		}






	}
}
