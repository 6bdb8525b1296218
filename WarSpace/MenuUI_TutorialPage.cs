/*
 * Loads the scene named "tutorial" when the start button is clicked.
 */
using UnityEngine;

public class MenuUI_TutorialPage : MonoBehaviour
{
    public UIButton startTutorialButton;

    void Start()
    {
        EventDelegate.Add(startTutorialButton.onClick, OnStartTutorialClick);
    }

    void OnStartTutorialClick()
    {
        Application.LoadLevel("tutorial");
    }
}
