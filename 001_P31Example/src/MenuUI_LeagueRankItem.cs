using UnityEngine;
using Prime31;

/// <summary>
/// One row of the players' or ships' league table.
/// </summary>
public class MenuUI_LeagueRankItem : MonoBehaviour
{
	public UILabel Rank;
	public UISprite Picture;
	public UITexture facebookPicture;
	public UISprite Background;
	public UILabel Name;
	public UILabel Rating;
	public UILabel Points;
	public UILabel Won;
	public UILabel Drawn;
	public UILabel Lost;

	private Player data;

	public Player Data
	{
		set
		{
			data = value;
			Name.text = value.Username;
			Rank.text = value.Rank.ToString("0");
			Picture.spriteName = value.SpriteName;
			Picture.enabled = true;
			facebookPicture.enabled = false;

			if (value.UseFacebookProfilePicture && value.FacebookId != "0")
			{
				if (!MenuUI_ShipRankItem.facebookTextures.ContainsKey(value.FacebookId))
					Facebook.instance.fetchProfileImageForUserId(value.FacebookId, OnProfileImageResult);
				else
					OnProfileImageResult(MenuUI_ShipRankItem.facebookTextures[value.FacebookId]);
			}

			Rating.text = value.Rating.ToString("0.00");
			Points.text = value.Points.ToString("0");
			Won.text = value.Wins.ToString();
			Drawn.text = value.Draws.ToString();
			Lost.text = value.Losses.ToString();
			if (value.Username == Player.Local.Username)
				Background.color = new Color(0.4f, 1f, 0.4f, 0.3f);
		}
	}

	void OnProfileImageResult(Texture2D texture)
	{
		if (gameObject == null || texture == null)
			return;

		Picture.enabled = false;
		facebookPicture.mainTexture = texture;
		facebookPicture.enabled = true;
		if (!MenuUI_ShipRankItem.facebookTextures.ContainsKey(data.FacebookId))
			MenuUI_ShipRankItem.facebookTextures.Add(data.FacebookId, texture);
	}
}
