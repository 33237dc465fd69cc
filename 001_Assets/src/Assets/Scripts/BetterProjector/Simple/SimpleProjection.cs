/*
 * Feeds a BetterProjector's projection to this object's own renderer, so that its material, not
 * the projector, does the drawing. Start turns off the projector's own drawing and wraps the
 * renderer in a helper. Each Update, that helper multiplies the projector's matrix by the object's
 * transform and sets the result as "_Projector" on the renderer.
 */
using Ixviro.V1_1;
using UnityEngine;

[ExecuteInEditMode]
public class SimpleProjection : MonoBehaviour
{

    public BetterProjector TheProjector;
    private Renderer r;
    private Matrix4x4 proMatrix;
    private SimpleProjectorRenderer pRenderer;

    void Start()
    {
        r = GetComponent<Renderer>();

        // If either is missing, pRenderer stays null and Update does nothing.
        if (!r || !TheProjector)
        {
            return;
        }

        // The projector still recomputes projectorMatrix each Update but skips its own mesh
        // drawing.
        TheProjector.DrawContent = false;


        pRenderer = new SimpleProjectorRenderer(r, TheProjector);
    }

    void Update()
    {
        if (pRenderer == null)
            return;

        pRenderer.DrawProjector();
    }

    private class SimpleProjectorRenderer
    {
        public Renderer target; //renderer that receives the projection matrix

        private Transform transform;
        private GameObject gameObject;
        private BetterProjector owner;
        private MaterialPropertyBlock block;

        public SimpleProjectorRenderer(Renderer target, BetterProjector owner)
        {
            this.owner = owner;
            Construct(target);
        }


        private void Construct(Renderer renderer)
        {
            target = renderer;
            gameObject = renderer.gameObject;
            transform = gameObject.transform;
        }


        public void DrawProjector()
        {
            Matrix4x4 objectMatrix = transform.localToWorldMatrix;

            // Takes this object's local vertex positions straight into projector texture space.
            Matrix4x4 matrix = owner.projectorMatrix * objectMatrix;
            // Setting this block replaces any property block already set on the renderer.
            block = new MaterialPropertyBlock();
            block.SetMatrix("_Projector", matrix);
            target.SetPropertyBlock(block);

        }
    }
}
