// Stands in for NGUI's UIButton: enabled through its collider, as NGUI does it (held here when it has none).
using UnityEngine;

public class UIButton : MonoBehaviour
{
    bool mIsEnabled = true;

    public bool isEnabled
    {
        get
        {
            Collider col = GetComponent<Collider>();
            return col != null ? col.enabled : mIsEnabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            mIsEnabled = value;
        }
    }
}
