/*
 * At start, if this object has a UITexture, shows the dialogue texture on it with an unlit
 * transparent colored shader and enables it.
 */
using Raltero.Api;
using UnityEngine;

namespace ContainerScripts
{
	public class DialogueTextureSetter : MonoBehaviour
	{
		private void Start()
		{
			UITexture texture = gameObject.GetComponent<UITexture>();
			
			if (texture != null)
			{
				texture.mainTexture = RalteroDialogue.Instance.Texture;
				texture.shader = Shader.Find("Unlit/Transparent Colored");
				texture.enabled = true;
			}
		}
	}
}
