using System.Diagnostics;

using UnityEngine;

/// <summary>
/// Holds the Crittercism settings and registers analytics logging.
/// </summary>
public class CrittercismLiveops: MonoBehaviour
{
  public bool disableCrittercism = false;
  public bool disableAnalyticsLogs = false;
  public static CrittercismLiveops Inst;
  public float queueFillPercentToStopSendingAnalyticsLogs = 0.3f;

  void Awake()
  {
    if (Inst == null)
    {
      Inst = this;
      // hack to get instance so it can be used in LogHandler, which is static
      TripeaksAnalyticsV2.RegisterLogAnalytics();
    }
    else
    {
      UnityEngine.Debug.LogError("duplicated instance");
      Destroy(this.gameObject);
    }
  }

  // rename to CrittercismLiveops to help devOps easy to identify
  void Start()
  {
    this.gameObject.name = "CrittercismLiveops";
    }
}

/// <summary>
/// An exception with a custom stacktrace. Should be used when a platform can't provide a real stacktrace. 
/// </summary>
class CrittercismException : System.Exception
{
  private string stack;

  public CrittercismException(string message): base(message)
  {
    StackTrace trace = new StackTrace(true);
    stack = trace.ToString();
  }

  public override string StackTrace
  {
    get { return stack; }
  }
}
