/*
 * Sets the attached texture sprite to the flag of the player's region once the region lookup
 * returns its name.
 */
using UnityEngine;
using ZenriRo;
using MPShooter = ZenriRo.MPShooter;

public class FlagTextureSprite : MonoBehaviour {
	private dfTextureSprite _textureSprite;
	
	public void Start () {	
		_textureSprite = GetComponent<dfTextureSprite>();
		MPShooter.GetPlayerRegion.GetRegion( (string regionName) => {
			_textureSprite.Texture = MPShooter.GetPlayerRegion.GetFlagForRegion(regionName);
		}, false);
	}
}
