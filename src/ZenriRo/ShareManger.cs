/*
 * Builds share text by appending the store path and a hashtag to the message, then passes it to
 * the Android share call.
 */
using UnityEngine;

namespace ZenriRo {
	public class ShareManger {
		public static string hashTag = "#MiniGuns";

		public static void ShareText(string headline, string subject, string text){
			string finalText = text + " " + MPShooter.Env.storePath + " " + hashTag;
			AndroidShare.CallShare (headline, subject, finalText);  
		}

		
		public static bool isInitialized = false;
		
	}
}
