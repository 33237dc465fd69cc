/*
 * Runs one shared dialog that shows either a one-button alert or a two-button confirm. Alert and
 * Confirm start the matching coroutine on the update manager in real time. Each coroutine waits
 * until any earlier dialog has finished, draws its localized texts and switches the dialog and
 * button states to show. It then polls until PressYES or PressNO records an answer, hides, runs
 * the callback and clears isShowing after one more yield, so queued dialogs run one at a time.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;
using Delegates;

public class euDialog : MonoBehaviour
{
    /// <summary>
    /// WAITING holds the coroutine's polling loop. YES or NO ends it and decides the confirm
    /// result.
    /// </summary>
    private enum State
    {
        WAITING,
        YES,
        NO
    }

    public TextField textTitle;
    public TextField textMessage;
    public TextField textOk;
    public TextField textYes;
    public TextField textNo;
    public EventStates dialogState;
    public EventStates buttonState;

    [System.NonSerialized]
    public static euDialog Inst;

    [System.NonSerialized]
    public bool isShowing = false;

    private State state;

    /// <summary>
    /// Only the first instance to wake becomes Inst. Any later one logs an error and destroys its
    /// own game object.
    /// </summary>
    void Awake() 
    {
        if (Inst == null)
            Inst = this;
        else
        {
            Debug.LogError("Multiple instance of euDialog...");
            Destroy(gameObject);
        }
    }

    public void PressYES(Dispatcher sender)
    {
        state = State.YES;
    }

    public void PressNO(Dispatcher sender)
    {
        state = State.NO;
    }

    /// <summary>
    /// The callback gets no answer, because either button press closes an alert.
    /// </summary>
    public CoroutineHandle Alert(string title, string message, string btnText = "OK", Action callback = null)
    {
        return UpdateMgr.Inst.StartSequence(gameObject, DoAlert(title, message, btnText, callback), SequenceType.RealTime);
    }

    public IEnumerator DoAlert(string title, string message, string btnText = "OK", Action callback = null)
    {
        while ( isShowing ) yield return null;

        // Set before drawing, so a dialog requested meanwhile keeps waiting in its own loop above.
        isShowing = true;
        state = State.WAITING;

        textTitle.DrawLocalizedText(title);
        textMessage.DrawLocalizedText(message);
        textOk.DrawLocalizedText(btnText);
        dialogState.ChangeStateTo("show");
        buttonState.ChangeStateTo("show1btn");

        while (state == State.WAITING)
        {
            yield return null;
        }

        dialogState.ChangeStateTo("hide");
        buttonState.ChangeStateTo("hideAlert");

        if (callback != null)
        {
            callback();
        }

        // isShowing stays set until the sequence resumes after this yield, so a queued dialog does
        // not start while this one is still hiding.
        yield return 1f;

        isShowing = false;
    }

    public CoroutineHandle Confirm(string title, string message, string btnYesText = "Yes", string btnNoText = "No", Action<bool> callback = null)
    {
        return UpdateMgr.Inst.StartSequence(gameObject, DoConfirm(title, message, btnYesText, btnNoText, callback), SequenceType.RealTime);
    }

    public IEnumerator DoConfirm(string title, string message, string btnYesText = "Yes", string btnNoText = "No", Action<bool> callback = null)
    {
        while (isShowing) yield return null;

        isShowing = true;
        state = State.WAITING;

        textTitle.DrawLocalizedText(title);
        textMessage.DrawLocalizedText(message);
        textYes.DrawLocalizedText(btnYesText);
        textNo.DrawLocalizedText(btnNoText);
        dialogState.ChangeStateTo("show");
        buttonState.ChangeStateTo("show2btn");

        while (state == State.WAITING)
        {
            yield return null;
        }

        dialogState.ChangeStateTo("hide");
        buttonState.ChangeStateTo("hideConfirm");

        if (callback != null)
        {
            // Passes true only when YES was pressed, and false for NO.
            callback(state == State.YES);
        }

        yield return 1f;

        isShowing = false;
    }
}
