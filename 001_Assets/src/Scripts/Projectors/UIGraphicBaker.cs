using UnityEngine;
using UnityEngine.UI;

namespace Ixviro.V1_1
{
    //Bakes a UI graphic's quad into a mesh so a BetterProjector can project onto it.
    [RequireComponent(typeof(Graphic))]
    public class UIGraphicBaker : MonoBehaviour
    {
        [System.NonSerialized]
        public BetterProjector owner;

        private Graphic graphic;
        private Vector3[] corners = new Vector3[4];

        private Graphic Graphic
        {
            get
            {
                if (!graphic) graphic = GetComponent<Graphic>();
                return graphic;
            }
        }

        //world-space bounds of the graphic's rect.
        public Bounds bounds
        {
            get
            {
                Graphic.rectTransform.GetWorldCorners(corners);
                Bounds b = new Bounds(corners[0], Vector3.zero);
                for (int i = 1; i < 4; i++) b.Encapsulate(corners[i]);
                return b;
            }
        }

        public Material[] sharedMaterials
        {
            get { return new Material[] { Graphic.material }; }
        }

        //local-space quad of the graphic's rect.
        public void BakeMesh(Mesh mesh)
        {
            Rect r = Graphic.rectTransform.rect;
            Color c = Graphic.color;
            mesh.Clear();
            mesh.vertices = new Vector3[] { new Vector3(r.xMin, r.yMin, 0f), new Vector3(r.xMin, r.yMax, 0f), new Vector3(r.xMax, r.yMax, 0f), new Vector3(r.xMax, r.yMin, 0f) };
            mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
            mesh.colors = new Color[] { c, c, c, c };
            mesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
            mesh.RecalculateBounds();
        }
    }
}
