// Stands in for the iTween animation library: a move reaches its end on the next frame, then calls its oncomplete.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutQuad,
        easeInOutSine,
    }

    Hashtable tweenArguments;

    // Keys are matched without regard to case, as iTween does.
    public static Hashtable Hash(params object[] args)
    {
        Hashtable hashTable = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hashTable[args[i].ToString().ToLower()] = args[i + 1];
        }
        return hashTable;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        target.AddComponent<iTween>().tweenArguments = args;
    }

    public static int Count(GameObject target)
    {
        return target.GetComponents<iTween>().Length;
    }

    void Update()
    {
        bool isLocal = tweenArguments.Contains("islocal") && (bool)tweenArguments["islocal"];
        Vector3 position = isLocal ? transform.localPosition : transform.position;
        if (tweenArguments.Contains("position"))
        {
            position = (Vector3)tweenArguments["position"];
        }
        if (tweenArguments.Contains("x")) position.x = (float)tweenArguments["x"];
        if (tweenArguments.Contains("y")) position.y = (float)tweenArguments["y"];
        if (tweenArguments.Contains("z")) position.z = (float)tweenArguments["z"];
        if (isLocal) transform.localPosition = position;
        else transform.position = position;

        enabled = false;
        Destroy(this);
        if (tweenArguments.Contains("oncomplete"))
        {
            GameObject target = tweenArguments.Contains("oncompletetarget") ? (GameObject)tweenArguments["oncompletetarget"] : gameObject;
            target.SendMessage((string)tweenArguments["oncomplete"], tweenArguments["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
        }
    }
}
