/*
 * Shows one information label per category toggle, matched by index, so information needs at least
 * as many entries as categoryToggles. Start leaves only the first label visible, and every toggle
 * change copies each toggle's value onto its label.
 */
using UnityEngine;

public class MenuUI_GameInformation : MonoBehaviour {

    public UIToggle[] categoryToggles;
    public UILabel[] information;

    void Start()
    {
        foreach (var toggle in categoryToggles)
        {
            EventDelegate.Add(toggle.onChange, OnToggleChange);
        }
        for (int i = 0; i < categoryToggles.Length; i++)
        {
            information[i].gameObject.SetActive(false);
        }
        information[0].gameObject.SetActive(true);
    }

    void OnEnable()
    {
        
    }

    void OnToggleChange()
    {
        for (int i = 0; i < categoryToggles.Length; i++)
        {
            information[i].gameObject.SetActive(categoryToggles[i].value);
        }
    }
}
