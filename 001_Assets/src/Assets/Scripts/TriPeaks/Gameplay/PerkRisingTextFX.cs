/*
 * Holds the parts of one rising perk-text effect, used by its controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerkRisingTextFX : ReloadableMonoBehaviour
{
    public RectTransform    rectTransform;
    public UnityEngine.UI.Text             textField;
    public Animator         animator;
}
