/*
 * Shows each guide page at most once per player while guides are enabled, and only one page at a
 * time. The page is marked viewed and saved as soon as it opens.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuUI_Guides : MonoBehaviour {

    public static MenuUI_GuidePopup ActiveGuide = null;
    public List<MenuUI_GuidePopup> Guides = new List<MenuUI_GuidePopup>();
    public List<BoxCollider> AlwaysAllowableColliders;

    public void ShowGuide(int guideId)
    {
        if (ActiveGuide != null)
        {

            return;
        }

        // Created on demand with 25 slots, so guideId must be below 25 and must also be a valid
        // index into Guides.
        if (Player.Local.GuidePagesViewed == null)
        {
            Player.Local.GuidePagesViewed = new bool[25];
        }

        if (Player.Local.GuidePagesViewed[guideId])
        {
            return;
        }

        if (!Player.Local.GuidesEnabled)
        {
            return;
        }
        

        SaveCollidersStateAndDisable();

        ActiveGuide = Guides[guideId];
        
        Guides[guideId].gameObject.SetActive(true);
        // ActiveGuide is cleared only when the guide raises OnClosed; until then every ShowGuide
        // call returns early.
        Guides[guideId].OnClosed += OnGuideClosed;

        
        Player.Local.GuidePagesViewed[guideId] = true;
        Utilities.SaveState(Player.Local, "local");


    }

    public void CloseGuide()
    {
        if (ActiveGuide != null)
        {
            ActiveGuide.gameObject.SetActive(false);
        }
    }

    void OnGuideClosed()
    {
        int guideIdClosed = ActiveGuide.GuidePageId;
        ActiveGuide.OnClosed -= OnGuideClosed;
        ActiveGuide = null;
        LoadColliderstState();

        // Closing guide 2 leads straight into guide 4, which still passes the viewed and enabled
        // checks.
        if (guideIdClosed == 2)
        {
            ShowGuide(4);
        }
    }

    public void SaveCollidersStateAndDisable()
    {


    }

    public void LoadColliderstState()
    {

    }

}
