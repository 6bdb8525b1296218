/*
 * Fills one row of match history from a server record. The setter picks the opponent's side by
 * comparing Username1 with the local player's name, then sets the name, ship and portrait, the
 * outcome labels and a relative time. A Facebook picture replaces the sprite when the record
 * allows it. Pictures are cached by Facebook id across all rows, so each id is fetched at most
 * once after its first successful result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuUI_HistoricalGameItem : MonoBehaviour {

    public UILabel timestamp;
    public UILabel hostilePlayer;
    public UILabel hostileShip;
    public UILabel outcome;
    public UILabel outcomeDetail;

    public UISprite hostileSprite;
    private string facebookId;
    private bool useFacebookPicture;
    public UITexture facebookPicture;

    /// <summary>
    /// Static, so all rows share it; entries are added only in OnProfileImageResult.
    /// </summary>
    public static Dictionary<string, Texture2D> facebookTextures = new Dictionary<string, Texture2D>();

    public Dictionary<string, object> Data
    {
        set
        {
            // When the local player is Username1 the opponent is player 2; in every other case the
            // opponent is taken to be player 1.
            if (value["Username1"].ToString() == Player.Local.Username)
            {
                hostilePlayer.text = value["Username2"].ToString();
                hostileShip.text = value["Ship2"].ToString();

                hostileSprite.spriteName = Player.GetSpriteName(int.Parse(value["ProfilePicture2"].ToString()));
                useFacebookPicture = value["UseFacebookProfilePicture2"].ToString() == "1" && value.ContainsKey("FacebookId2");

                if (useFacebookPicture)
                {
                    facebookId = value["FacebookId2"].ToString();
                }
            }
            else
            {
                hostilePlayer.text = value["Username1"].ToString();
                hostileShip.text = value["Ship1"].ToString();
                
                hostileSprite.spriteName = Player.GetSpriteName(int.Parse(value["ProfilePicture1"].ToString()));
                useFacebookPicture = value["UseFacebookProfilePicture1"].ToString() == "1" && value.ContainsKey("FacebookId1");
                if (useFacebookPicture)
                {
                    facebookId = value["FacebookId1"].ToString();
                }
            }

            facebookPicture.enabled = false;
            // An id of "0" skips the picture, and the plain sprite stays visible.
            if (useFacebookPicture && facebookId != "0")
            {
                if (!facebookTextures.ContainsKey(facebookId))
                {
                    Prime31.Facebook.instance.fetchProfileImageForUserId(facebookId, OnProfileImageResult);
                }
                else
                {
                    OnProfileImageResult(facebookTextures[facebookId]);
                }
            }

            // For winCause "0" the labels describe a withdrawal and for "1" a destruction; a
            // missing or null winnerId means a draw. Any other cause leaves the outcome labels as
            // they were.
            if (value["winCause"].ToString() == "0")
            {
                if (!value.ContainsKey("winnerId") || value["winnerId"] == null)
                {
                    outcome.text = "Draw";
                    outcomeDetail.text = "Both Withdrew";
                }
                else
                {
                    bool won = value["winnerId"].ToString() == Player.Local.Id.ToString();
                    outcome.text = won ? "Victory" : "Defeat";
                    outcomeDetail.text = won ? "Enemy Withdrew" : "You Withdrew";

                }
            }
            else if (value["winCause"].ToString() == "1")
            {
                if (!value.ContainsKey("winnerId") || value["winnerId"] == null)
                {
                    outcome.text = "Draw";
                    outcomeDetail.text = "Both Destroyed";
                }
                else
                {
                    var won = value["winnerId"].ToString() == Player.Local.Id.ToString();
                    outcome.text = won ? "Victory" : "Defeat";
                    outcomeDetail.text = won ? "Enemy Destroyed" : "Destroyed";
                }
            }
            // end is parsed and compared with DateTime.Now, the local clock.
            DateTime endTime = DateTime.Parse(value["end"].ToString());
            TimeSpan elapsed = DateTime.Now - endTime;
            if (elapsed.TotalHours < 1)
            {
                timestamp.text = elapsed.TotalMinutes.ToString("0") + " min\nago";
            }
            else if (elapsed.TotalDays < 1)
            {
                timestamp.text = elapsed.TotalHours.ToString("0") + " hours\nago";
            }
            else if (elapsed.TotalDays < 2)
            {
                // For example, 30 hours elapsed gives TotalDays 1.25, so the label reads "1 day"
                // and then "6 hours ago".
                timestamp.text = "1 day\n" + (elapsed.TotalHours - 24).ToString("0") + " hours ago";
            }
            else if (elapsed.TotalDays < 30)
            {
                timestamp.text = elapsed.TotalDays.ToString("0") + " days\nago";
            }
            else if (elapsed.TotalDays < 365)
            {
                timestamp.text = "Over a\nmonth ago";
            }
            else
            {
                timestamp.text = "Over a\nyear ago";
            }
        }
    }
    
    private void OnProfileImageResult(Texture2D texture)
    {
        // Unity reports a destroyed component as null, so a reply that arrives after the row is
        // gone is ignored.
        if (this == null)
        {
            return;
        }

        if (texture != null)
        {
            hostileSprite.enabled = false;
            facebookPicture.mainTexture = texture;
            facebookPicture.enabled = true;
            if (!facebookTextures.ContainsKey(facebookId))
            {
                facebookTextures.Add(facebookId, texture);
            }
        }
        else
        {
            hostileSprite.enabled = true;
            facebookPicture.enabled = false;
        }
    }
}
