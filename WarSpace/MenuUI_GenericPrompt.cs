using UnityEngine;

public class MenuUI_GenericPrompt : MonoBehaviour
{
    /// <summary>
    /// Public so the texts can be assigned from outside; the class has no logic of its own.
    /// </summary>
    public UILabel Title;
    public UILabel Detail;
    // Use this for initialization
    void Start()
    {

    }
}
