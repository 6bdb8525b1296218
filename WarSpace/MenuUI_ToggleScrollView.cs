using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
/// <summary>
/// An implementation for toggled scroll views. Allows for a background sprite with centered highlighting on toggles and single select.
/// </summary>
public class MenuUI_ToggleScrollView : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Reports the position of the newly checked toggle in the created list. That position equals
    /// the number in its sprite name.
    /// </summary>
    public event Action<int> OnSelectedIndexChange;

    #endregion



    #region Public Prefab Type Properties

    /// <summary>
    /// The toggle background atlas.
    /// </summary>
    public UIAtlas Atlas;

    /// <summary>
    /// The toggle background sprite prefix.
    /// </summary>
    public string BackgroundSpritePrefix;

    /// <summary>
    /// The toggle background sprite postfix.
    /// </summary>
    public string BackgroundSpritePostfix;

    /// <summary>
    /// The toggle prefab.
    /// </summary>
    public GameObject TogglePrefab;

    /// <summary>
    /// The toggle group.
    /// </summary>
    public int ToggleGroup;

    /// <summary>
    /// The scroll view.
    /// </summary>
    public UIScrollView scrollView;

    #endregion



    #region Public Properties

    /// <summary>
    /// Returns the first checked toggle, or -1 when none is checked or no toggles have been created
    /// yet.
    /// </summary>
    public int SelectedIndex
    {
        get
        {
            for (int i = 0; i < indexedToggles.Count; i++)
            {
                if (indexedToggles[i].value)
                {
                    return i;
                }
            }

            return -1;
        }
        set
        {
            // Out-of-range values are ignored without error. Only the target toggle is checked
            // here; unchecking the others is left to the shared toggle group.
            if (value >= 0 && value < indexedToggles.Count)
            {
                indexedToggles[value].value = true;
            }
        }
    }

    #endregion



    #region Private Type Fields

    private UIGrid ContainerGrid;

    private bool refreshCollider;

    private List<UIToggle> indexedToggles = new List<UIToggle>();

    #endregion



    #region Private Type Methods

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    private void Start()
    {
        // Get the grid that we're working with.
        ContainerGrid = GetComponentInChildren<UIGrid>();

        // Loop through the spirit naming convensions given until we can no longer find any sprites with that format.
        int index = 0;
        UISpriteData sprite;
        // Sprites must be numbered from 0 with no gaps, because the loop stops at the first
        // missing name. With prefix "bg" and an empty postfix, "bg0", "bg1" and "bg3" give only
        // two toggles.
        while ((sprite = Atlas.GetSprite(BackgroundSpritePrefix + index.ToString() + BackgroundSpritePostfix)) != null)
        {
            // Create a new toggle.
            UIToggle newToggle = Instantiate(TogglePrefab).GetComponent<UIToggle>();
            newToggle.group = ToggleGroup;
            // List order follows the sprite number. SelectedIndex and the event indices rely on
            // this.
            indexedToggles.Add(newToggle);

            // Name the new toggle to that sprite.
            newToggle.name = sprite.name;

            // Add it to this toggleable list.
            newToggle.transform.parent = ContainerGrid.transform;
            // Assigning transform.parent keeps the world scale, so the local scale is reset to
            // make the toggle follow the grid's scale.
            newToggle.transform.localScale = Vector3.one;
            newToggle.transform.transform.localPosition = new Vector3(0, 0, -2);

            // Set the sprite to the toggle.
            newToggle.transform.Find("Background").GetComponent<UISprite>().atlas = Atlas;
            newToggle.transform.Find("Background").GetComponent<UISprite>().spriteName = sprite.name;

            // Set the scroll view to the toggle.
            newToggle.GetComponent<UIDragScrollView>().scrollView = GetComponentInChildren<UIScrollView>();

            // Add the listener, so we can figure out when the selection has changed.
            EventDelegate.Add(newToggle.onChange, SelectedIndexChange);

            // If this is the sprite we currently use, set it as toggled.
            if (sprite.name == Player.GetSpriteName(Player.Local.ProfilePicture))
            {
                newToggle.value = true;
            }
            else
            {
                newToggle.value = false;
            }

            index++;
        }

        // Reset the view to just in case it was not done right.
        StartCoroutine("DelayedUpdate");
    }

    /// <summary>
    /// We need some delays for this to properly work.
    /// </summary>
    /// <returns>The update.</returns>
    private IEnumerator DelayedUpdate()
    {
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        ContainerGrid.repositionNow = true;

        scrollView.ResetPosition();
    }

    /// <summary>
    /// On the first enable, Unity calls OnEnable before Start. The list is still empty then, so
    /// nothing fires; only later re-enables report the current selection.
    /// </summary>
    private void OnEnable()
    {
        // Call the event since the page was just enabled.
        foreach (UIToggle toggle in indexedToggles)
        {
            if (toggle.value)
            {
                if (OnSelectedIndexChange != null)
                {
                    OnSelectedIndexChange(indexedToggles.IndexOf(toggle));
                }
            }
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // A refresh takes two frames. The collider is disabled on the first frame, then re-enabled
        // on the next, which also clears the flag.
        if (refreshCollider)
        {
            if (GetComponentInChildren<BoxCollider>().enabled)
            {
                GetComponentInChildren<BoxCollider>().enabled = false;
            }
            else
            {
                GetComponentInChildren<BoxCollider>().enabled = true;
                refreshCollider = false;
            }
        }
    }

    /// <summary>
    /// Indexes a toggle change.
    /// </summary>
    private void SelectedIndexChange()
    {
        // onChange also fires for the toggle being unchecked. Reporting only the checked one gives
        // a single event per change of selection.
        if (UIToggle.current.value)
        {
            if (OnSelectedIndexChange != null)
            {
                OnSelectedIndexChange(indexedToggles.IndexOf(UIToggle.current));
            }
        }
    }

    #endregion
}
