using UnityEngine;
using UnityEngine.UI;

public class PerkRisingTextFX : ReloadableMonoBehaviour
{
    public RectTransform    rectTransform;
    public Text             textField;
    public Animator         animator;
}
