/*
 * Makes a text object rise while it fades, then destroys it once its duration has passed.
 */
using System;
using UnityEngine;

public class RisingTextFX : ReloadableMonoBehaviour
{
    [System.NonSerialized]
    public TextField textField;
    [System.NonSerialized]
    public Transform root;

    public float duration = 1;
    public float distance = 1;

    float factor = 0;
    float invDuration;

    float prevF = 0;
    
    void Awake()
    {
        root = transform;
        textField = GetComponent<TextField>();
    }

    void Start()
    {
        // Computed once in Start, so a duration changed later has no effect and a zero duration
        // makes the step infinite.
        invDuration = 1f / duration;

    }

    public void Update()
    {
        factor += Time.deltaTime * invDuration;
        float f = Interpolator.LinearToSlow(factor);

        // Moving by the change in the eased value each frame makes the total rise equal distance
        // times the final eased value.
        float dif = f - prevF;
        prevF = f;

        root.localPosition += new Vector3(0, distance * dif);
        
        Color col = textField.modColor;
        // A cubic fade keeps the text mostly opaque early on: at f=0.5 alpha is 0.875.
        col.a = 1f - f * f * f;
        textField.modColor = col;

        if (factor >= 1)
        {
            Destroy(gameObject);
        }
    }
}
