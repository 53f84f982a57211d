/*
 * Value wrapper around a Photon player that exposes its id and its nickname, team id and team
 * mark, all kept as Photon custom properties. A wrapper with no player reports netId -1 and
 * returns the supplied defaults, and its setters return false without sending anything. Reads look
 * up the player's customProperties table; writes send a one-entry Hashtable through
 * SetCustomProperties.
 */
using UnityEngine;
using System.Collections;

namespace ZenriRo.MPShooter
{
	public struct NetPlayer
	{
        public static class Properties
        {
            public const string Nick = "nick";
            public const string Team = "team";
            public const string TeamMark = "teamMark";
        }
		public NetPlayer(int photonPlayerId)
		{
			_photonPlayer = null;
			// A negative id skips the lookup and leaves the wrapper empty.
			if(photonPlayerId >= 0){
				_photonPlayer = PhotonPlayer.Find(photonPlayerId);
			}
		}
		
		public NetPlayer(PhotonPlayer player)
		{
			_photonPlayer = player;
		}

		public NetPlayer(PhotonView view)
		{
			// Wraps whichever player owns the view.
			_photonPlayer = view.owner;
		}
		
		private PhotonPlayer _photonPlayer;
		
		//static
		public static int localPlayerNetId
		{
			get {return PhotonNetwork.player.ID;}
		}
		
		//static
		public static NetPlayer localPlayer
		{
			// A new wrapper on each call; the struct holds only the player reference.
			get { return new NetPlayer( PhotonNetwork.player ); }
		}
		
		public int netId
		{
			get {return _photonPlayer != null ? _photonPlayer.ID : -1;}
		}

        public string name
        {
            get
            {
                return GetProperty<string>(Properties.Nick, string.Empty);
            }
            set
            {
                SetProperty<string>(Properties.Nick, value);
            }
        }
		
		public int teamId
		{
			get			
			{
                // -1 comes back when the property was never set or there is no player.
                return GetProperty<int>(Properties.Team, -1);
			}
            set
            {
                SetProperty<int>(Properties.Team, value);
            }
		}

        public string teamMark
		{
			get
			{
                return GetProperty<string>(Properties.TeamMark, string.Empty);
			}
            set
            {
                SetProperty<string>(Properties.TeamMark, value);
            }
		}

        public static NetPlayer Get(int netId)
        {
            return new NetPlayer(netId);
        }

        public T GetProperty<T> (string propertyName, T defaultVal)
        {
            return GetProperty<T>(_photonPlayer, propertyName, defaultVal);
        }

        public bool SetProperty<T> (string propertyName, T newVal)
        {
            return SetProperty<T>(_photonPlayer, propertyName, newVal);
        }

        public static T GetProperty<T>(PhotonPlayer player, string propertyName, T defaultVal)
        {
            if (player == null)
            {
                return defaultVal;
            }

            object temp = null;
            if(!player.customProperties.TryGetValue(propertyName, out temp))
            {
                return defaultVal;
            }

            // The stored value is cast directly, so a value of another type throws
            // InvalidCastException instead of returning the default.
            return (T)temp;
        }

        public static bool SetProperty<T>(PhotonPlayer player, string propertyName, T newVal)
        {
            if (player == null)
            {
                return false;
            }

            var properties = new ExitGames.Client.Photon.Hashtable();
            properties.Add(propertyName, newVal);
            // True only shows that a player was present and the request was sent.
            player.SetCustomProperties(properties);

            return true;
        }
	}
}
