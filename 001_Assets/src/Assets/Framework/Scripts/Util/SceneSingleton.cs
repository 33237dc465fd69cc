using UnityEngine;

public class SceneSingleton<T> : MonoBehaviour where T : SceneSingleton<T>
{
  static T _instance;

  public static bool Exists
  {
    get
    {
      if (_instance == null)
      {
        _instance = (T)FindObjectOfType(typeof(T));
      }
      return _instance != null;
    }
  }

  public static T Instance
  {
    get
    {
      if (_instance == null)
      {
        _instance = (T)FindObjectOfType(typeof(T));
        if (_instance == null)
        {
          _instance = new GameObject(typeof(T).Name).AddComponent<T>();
        }
      }
      return _instance;
    }
  }

  protected virtual void OnDestroy()
  {
    if (_instance == this)
    {
      _instance = null;
    }
  }
}
