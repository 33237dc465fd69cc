/*
 * A dialogue view for getting more tokens. In Start it places an instance of the bundle manager
 * prefab under the "Anchor-Center" child and passes it the context string. OnCreate supplies that
 * context from the launch parameters, so it must run before Start. Otherwise the manager gets a
 * null context.
 */
using System.Collections.Generic;
using Raltero.Api;
using UnityEngine;

namespace ContainerScripts
{
    public class DialogueMoreTokensController : MonoBehaviour, IRalteroDialogueView
    {
        private const string ContextKeyName = "context"; // Key to access param sent upon dialog launch
        public GameObject tokenBundleManagerPrefab;

        private string context;


        void Start()
        {
            Transform dialogueMoreTokensAnchor = transform.FindChild("Anchor-Center");
            GameObject tokenBundleManagerInstance =
                (GameObject)Instantiate(tokenBundleManagerPrefab);

            tokenBundleManagerInstance.transform.parent = dialogueMoreTokensAnchor;
            tokenBundleManagerInstance.transform.localPosition = new Vector3(0, 0, 0);
            tokenBundleManagerInstance.transform.localScale = new Vector3(1, 1, 1);
            // Only the root of the instance gets this layer, not its children.
            tokenBundleManagerInstance.layer = gameObject.layer;

            var tokenBundleManager = tokenBundleManagerInstance.GetComponent<TokenBundleManager>();
            if(tokenBundleManager != null)
            {
                tokenBundleManager.Context = context;
            }
        }

        public void OnCreate(Dictionary<string, object> createParams)
        {
            if(createParams.ContainsKey(ContextKeyName))
            {
                // A value that is not a string leaves the context null.
                context = createParams[ContextKeyName] as string;
            }
        }

        public void OnPosition()
        {
        }

        public void OnClose()
        {
        }

        public void OnDestroy()
        {
        }
    }
}
