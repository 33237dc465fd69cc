using Ixviro.V1_1;

/// <summary>
/// The screen that shows the end of a club event.
/// </summary>
public class EventEndController : UIBaseController
{
    public static EventEndController Inst;

    void Awake()
    {
        Inst = this;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    public static bool IsShowing
    {
        get { return Inst != null && Inst.panel != null && Inst.panel.activeInHierarchy; }
    }
}
