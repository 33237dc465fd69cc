/*
 * Drives the next button of the event intro cutscene: each click ends the current screen, and the
 * fourth click switches eventStartStates to "abort". Every frame, Update gives the button its
 * active look only on screens whose name contains "Idle", and relabels it with the localized
 * "exit" text when that name also contains "3".
 */
using UnityEngine;
using System;

public class LeaderboardEventStart : MonoBehaviour
{
    public Ixviro.V1_1.EventStates eventStartStates;

    public GameObject nextButton;

    public TextField buttonText;

    int clickCount;

    public Cutscene cscene;

    void Start()
    {
    }

    void OnEnable()
    {
        clickCount = 0;

        foreach (var screen in cscene.screens)
        {
            if (screen.name.Contains("Idle"))
            {
                // Runs on each enable, so screens whose name contains "Idle" get a timeout of 10
                // every time.
                screen.timeout = 10.0f;
            }
        }
    }

    public void NextButtonClicked(Ixviro.V1_0.Dispatcher sender)
    {
        cscene.EndCurrentScreen(null); 

        clickCount++;

        if (clickCount >= 4)
        {
            eventStartStates.ChangeStateTo("abort");
        }
    }

    void Update()
    {
        var curScreen = cscene.GetCurrentScreen();
        if (curScreen != null)
        {
            if (curScreen.name.Contains("Idle"))
            {
                SetButtonStatus(true);
                if (curScreen.name.Contains("3"))
                {
                    // Both currentText and text are set to the same localized string.
                    buttonText.currentText = Text.Inst["exit"];
                    buttonText.text = Text.Inst["exit"];
                }
            }
            else
            {
                SetButtonStatus(false);
            }
        }
    }

    void SetButtonStatus(bool status)
    {
        // Dimmed tint used when status is false; full white, Vector4.one, when it is true.
        Color target = new Vector4(0.7f, 0.7f, 0.7f, 0.8f);
        if (status)
        {
            target = Vector4.one;
        }
        // Renderer.material gives this renderer its own material instance, so the tint does not
        // spread to other objects sharing the material.
        Material tapMat = nextButton.GetComponent<Renderer>().material;
        tapMat.color = target;
        buttonText.tint = target;
    }
}
