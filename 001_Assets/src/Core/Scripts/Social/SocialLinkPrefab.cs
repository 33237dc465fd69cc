/*
 * Reads and hides the email and username inputs, found by child name on this object; an email
 * assigned through Email takes precedence over the input field's text.
 */
using UnityEngine;

using Ixviro.V1_1;
using Ixviro.V1_0;

using Raltero;

public class SocialLinkPrefab : MonoBehaviour
{
  private string email;

  public string Email
  {
    get
    {
      if (email != null)
        return email;
      var UI = UnityUtils.FindChild(gameObject, "Email Input").GetComponent<UIInput>();
      return UI.text;
    }
    set { email = value; }
  }

  public string Username
  {
    get
    {
      var UI = UnityUtils.FindChild(gameObject, "Username Input").GetComponent<UIInput>();
      return UI.text;
    }
  }

  public void HideEmail()
  {
    var UI = UnityUtils.FindChild(gameObject, "Email Input");
    UI.SetActive(false);
  }
}
