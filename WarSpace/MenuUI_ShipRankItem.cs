/*
 * Shows one player's row in a leaderboard. Assigning Data writes the name, rank, rating, points
 * and win, draw and loss counts into the labels and shows the player's sprite. When the player has
 * opted in, the row swaps in their Facebook profile picture once it is available. Fetched pictures
 * go into a static dictionary keyed by Facebook id and shared by every row, so later rows reuse a
 * picture instead of fetching it again.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

public class MenuUI_ShipRankItem : MonoBehaviour {
    
    /* Static instance properties */
    public static Dictionary<string, Texture2D> facebookTextures = new Dictionary<string, Texture2D>();
    
    /* Instance inspector properties */
    public UILabel Rank;
    public UISprite Picture;
    public UISprite Background;
    public UILabel Name;
    public UILabel Rating;
    public UILabel Points;
    public UILabel Won;
    public UILabel Drawn;
    public UILabel Lost;
    public UITexture facebookPicture;
    
    /* Static properties */
    // none
    
    /* Instance variables */
    private Player data;
    
    /* Delegates, events */
    // none
    
    /* Constructors and singleton access */
    // none
    
    /* Wrappers to expose inspector properties */
    public Player Data {
        get {
            return data;
        }
        set {
            data = value;
            Name.text = value.Username;
            // Rank and Points are formatted with no decimals and Rating with two, so a rating of
            // 3.14159 shows as "3.14".
            Rank.text = value.Rank.ToString("0");
            Picture.spriteName = value.SpriteName;
            // The sprite is shown and the Facebook texture hidden before any fetch, so a row
            // reused for another player doesn't keep the previous picture while a fetch is
            // pending.
            Picture.enabled = true;
            facebookPicture.enabled = false;
            
            // An id of "0" is treated as having no account, so no fetch is made and the sprite
            // stays.
            if (value.UseFacebookProfilePicture && value.FacebookId != "0") {
                if(!facebookTextures.ContainsKey(value.FacebookId)) {
                    Facebook.instance.fetchProfileImageForUserId(value.FacebookId, OnProfileImageResult);
                }
                else {
                    // A cached texture is applied at once through the same callback a fetch would
                    // use.
                    OnProfileImageResult(facebookTextures[value.FacebookId]);
                }
            }
            
            Rating.text = value.Rating.ToString("0.00");
            Points.text = value.Points.ToString("0");
            Won.text = value.Wins.ToString();
            Drawn.text = value.Draws.ToString();
            Lost.text = value.Losses.ToString();
            // Tints the row whose username equals the local player's with a translucent green.
            if (value.Username == Player.Local.Username) {
                Background.color = new Color(0.4f, 1f, 0.4f, 0.3f);
            }
        }
    }
    
    /* Unity lifecycle methods */
    // none
    
    /* Public methods */
    // none
    
    /* Private Methods */
    
    void OnProfileImageResult(Texture2D texture) {
        // The fetch completes asynchronously, and the row may have been destroyed in the meantime.
        // Unity's overloaded == reports a destroyed component as null, so the callback returns
        // before touching its widgets.
        if (this == null) {
            return;
        }
        if (texture != null) {
            Picture.enabled = false;
            facebookPicture.mainTexture = texture;
            facebookPicture.enabled = true;
            
            // Checked again because two rows with the same id can both start a fetch before either
            // result arrives, and Dictionary.Add throws on a duplicate key.
            if (!facebookTextures.ContainsKey(Data.FacebookId)) {
                facebookTextures.Add(Data.FacebookId, texture);
            }
            
        } else {
            // A null texture falls back to the sprite, and nothing is cached, so the next
            // assignment for that id fetches again.
            Picture.enabled = true;
            facebookPicture.enabled = false;
        }
    }
    
    /* Coroutines */
    // none
    
    /* Static methods */
    // none
    
    /* Event handling */
    // none
}
