using Ixviro.V1_1;

/// <summary>
/// The game's rules and help screen.
/// </summary>
public class CallHelp : UIBaseController
{
    public static CallHelp Inst;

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
}
