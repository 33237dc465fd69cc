using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Ixviro.V1_1
{
    //Project a material onto any objects within the projector's frustrum.
    //Does quite a few things that Unity's default projector component doesn't (skinning, ui, frustum culling, world-space offset, arbitrary z and scale, ect.)
    //Does not currently affect lighting nor receive shadows.
    [ExecuteInEditMode]
    public class BetterProjector : MonoBehaviour, IWarnable
    {
        public bool DrawContent = true, //false is useful to test other properties of the shader
            orthographic; //use an orthographic instead of a perspective projection.

        public float nearClipPlane = 0.1f, //world units
            farClipPlane = 100f; //world units

        public LayerMask ignoreLayers; //any objects that might otherwise be projected onto that fall within one of these layers will be ignored. serves as an alternative to the IgnoreProjector tag.
        public bool forceSameRenderQueue = true; //will set the render queue of the source material to the render queue of the material on the object. this usually can reduce flicker on objects with transparency.

        public float //only one field of view mode can be selected at once.
            fieldOfView = 60f, //when orthographic = false, vertical field of view in degrees.
            aspectRatio = 1.0f, //width / height of the frustrum.
            orthographicSize = 10f; //when orthographic = true, half the vertical size of the frustrum in world-units.

        public float zBias = -0.0001f; //offset the projection away from the object to avoid z-fighting

        public Material material = null;
        [ObjectType(typeof(GameObject))]
        public ObjectByPath targetsRoot; //target root to project onto. applies to all child renderers on all levels that match the layermask. material must be based on the default material.
        public bool projectOntoActiveRenderers = true,
                    projectOntoInactiveRenderers = false,
                    projectOntoSkinnedMeshes = true,
                    ignoreTheIgnoreProjectorTag = true; //also project onto materials tagged IgnoreProjector
        public bool findTargetsDynamically = false; //resolve targets every update. useful if targets are either dynamically loadable or spawnable.
        public Renderer[] specificTargets; //renderers to project onto in addition to those found under targetsRoot.
        public Graphic[] specificUITargets; //UI graphics to project onto in addition to those found under targetsRoot.
        public Camera cameraFilter = null; //only render the projection when this camera is the one being rendered to.

        public bool performFrustumCulling = true; //do not draw objects that are outside of the view of the projector.

        public string targetMaskPropertyName = "_MainTex", //property on base material -> from where should the projectors mask be taken
            targetMaskPropertyName2 = "_SubTex", //property used when the base material is in separated pixel format -> from where should the projectors mask be taken
            projectorMaskPropertyName = "_TargetTex", //placeholder property on projector -> where to set the targets mask to
            projectorCookiePropertyName = "_ShadowTex"; //placeholder property on projector -> where to apply the frustrum mask amongst the other tweaks (should be the same as what Unity uses for its cookies )

        public bool biasInCameraDirection; //offset along the viewing camera's direction instead of the projector's forward direction.

        #region Private fields

        [SerializeField, HideInInspector]
        private Transform parentOnTargetAutoConfig = null;

        [System.NonSerialized]
        private bool needInitialTargets = true;
        private FastList<ProjectorRenderer> projectorRenderers = new FastList<ProjectorRenderer>(64);
        private Dictionary<Object, ProjectorRenderer> targetToProjectorMap = new Dictionary<Object, ProjectorRenderer>();
        private FastList<Object> meshRendererList = new FastList<Object>(64); //used during processing of targets (find, manual, ect.)
        private Dictionary<Material, bool> usesSecondaryTarget = new Dictionary<Material, bool>();
        [HideInInspector]
        public bool
            shaderHasZWriteOn = false;

        public Matrix4x4 projectorMatrix = Matrix4x4.identity, //transform point to texture space
            zBiasMatrix = Matrix4x4.identity;
        private Matrix4x4 zNegateMatrix = Matrix4x4.identity;
        public bool
            allowScaling; //when false, the projector's scale is ignored.
        private Plane[] frustumPlanes;

        private Dictionary<MaterialKey, Material> materialMap = new Dictionary<MaterialKey, Material>(); //render queue / texture -> material clone
        struct MaterialKey
        {
            public int renderQueue;
            public Texture texture;
            public override int GetHashCode()
            {
                return renderQueue ^ (!texture ? 0 : texture.GetHashCode());
            }
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }
                MaterialKey other = (MaterialKey)obj;
                return renderQueue == other.renderQueue && texture == other.texture;
            }
        }

        private Transform transform;
        private Material materialMapBaseMat, //full validation of materialMap content
                        materialMapBaseMatClone; //light-weight check for changes in the pre-processed material
        private bool materialMapBaseMatConfirmedThisFrame = false; //optimization
        private class ProjectorRenderer //encapsulates baking and rendering for object instances
        {
            public Object target; //renderer or graphic being projected onto
            private bool hasRenderer;
            private Renderer renderer;
            private UIGraphicBaker baker;
            private Transform transform;
            private GameObject gameObject;
            private MeshFilter meshFilter;
            private SkinnedMeshRenderer skinnedMeshRenderer;
            private Mesh bakedMesh;
            private MaterialPropertyBlock properties = new MaterialPropertyBlock();
            private BetterProjector owner;

            public ProjectorRenderer(Object target, BetterProjector owner)
            {
                this.owner = owner;
                if (target is Renderer) Construct((Renderer)target);
                else if (target is Graphic) Construct((Graphic)target);
            }

            private void Construct(Renderer renderer)
            {
                target = renderer;
                this.renderer = renderer;
                hasRenderer = true;
                gameObject = renderer.gameObject;
                transform = gameObject.transform;
                meshFilter = gameObject.GetComponent<MeshFilter>();
                if (!meshFilter)
                {
                    skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
                    if (skinnedMeshRenderer)
                    {
                        bakedMesh = new Mesh();
                        bakedMesh.hideFlags |= HideFlags.DontSave;
                    }
                }
            }

            private void Construct(Graphic graphic)
            {
                target = graphic;
                baker = SceneHelper.GetOrAddComponent<UIGraphicBaker>(graphic.gameObject);
                baker.owner = owner;
                gameObject = graphic.gameObject;
                transform = gameObject.transform;
                //always bake
                bakedMesh = new Mesh();
                bakedMesh.hideFlags |= HideFlags.DontSave;
            }

            private int GetVisibleLayer()
            {
                if (!hasRenderer ? !baker : !renderer) return -1;
                int layer = gameObject.layer;
                if (!owner.findTargetsDynamically) //note: we've already applied these filters during target finding if findTargetsDynamically is false
                {
                    if ((owner.ignoreLayers & (1 << layer)) != 0) return -1;
                    bool r = gameObject.activeInHierarchy && (!hasRenderer ? baker.enabled : renderer.enabled),
                        st = !r ? owner.projectOntoInactiveRenderers : owner.projectOntoActiveRenderers;
                    if (!st) return -1;
                }
                if (owner.performFrustumCulling && !GeometryUtility.TestPlanesAABB(owner.frustumPlanes, !hasRenderer ? baker.bounds : renderer.bounds)) return -1;
                return layer;
            }

            public void DrawProjector(bool draw)
            {
                int layer = GetVisibleLayer();
                if (layer == -1) return;

                Matrix4x4 matrix;
                Mesh mesh;
                if (meshFilter)
                {
                    mesh = meshFilter.sharedMesh;
                    matrix = transform.localToWorldMatrix;
                }
                else
                {
                    if (skinnedMeshRenderer)
                    {
                        skinnedMeshRenderer.BakeMesh(bakedMesh);
                        matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                    }
                    else //ui graphic
                    {
                        baker.BakeMesh(bakedMesh);
                        matrix = transform.localToWorldMatrix;
                    }
                    mesh = bakedMesh;
                }

                Matrix4x4 projection = owner.projectorMatrix * matrix;
                matrix = owner.zBiasMatrix * matrix;

                Material[] mats = !hasRenderer ? baker.sharedMaterials : renderer.sharedMaterials;
                if (mats == null) return;
                int subMeshCount = Mathf.Min(mesh.subMeshCount, mats.Length);
                for (int i = 0; i < subMeshCount; i++)
                {
                    Material sourceMaterial = mats[i];

                    properties.Clear();
                    properties.SetMatrix("_Projector", projection);
                    Material mat;
                    if (sourceMaterial)
                    {
                        if (owner.GetMaterialNeedsMaskOverride())
                        {
                            Texture mask;
                            string pName = !owner.UsesSecondaryTarget(sourceMaterial) ? owner.targetMaskPropertyName : owner.targetMaskPropertyName2;
                            mask = !sourceMaterial.HasProperty(pName) ? null : sourceMaterial.GetTexture(pName);
                            if (mask) properties.SetTexture(owner.projectorMaskPropertyName, mask);
                        }
                        MaterialKey key = new MaterialKey() { renderQueue = sourceMaterial.renderQueue };
                        mat = owner.GetMaterial(ref key);
                    }
                    else mat = owner.material;
                    if (draw) Graphics.DrawMesh(mesh, matrix, mat, layer, owner.cameraFilter, i, properties);
                }
            }

            public void Cleanup()
            {
                SceneHelper.Destroy(bakedMesh);
                SceneHelper.Destroy(baker);
            }
        }
        #endregion

        public bool GetMaterialNeedsMaskOverride()
        {
            if (needsOverride_cachedProjectorMaskPropertyName != projectorMaskPropertyName) CacheGetMaterialNeedsMaskOverride();
            return needsOverride_cachedValue;
        }

        private bool needsOverride_cachedValue;
        private string needsOverride_cachedProjectorMaskPropertyName;
        private void CacheGetMaterialNeedsMaskOverride()
        {
            needsOverride_cachedProjectorMaskPropertyName = projectorMaskPropertyName;
            needsOverride_cachedValue = projectorMaskPropertyName.Length > 0 && targetMaskPropertyName.Length > 0 &&
                material && material.HasProperty(projectorMaskPropertyName) && !material.GetTexture(projectorMaskPropertyName);
        }

        private int GetOnTopRenderQueue(int renderQueue)
        {
            if (meshRendererList.Count == 0 || meshRendererList[0] is Renderer) //target is a renderer (not a ui element)
                if (renderQueue > 2500 || shaderHasZWriteOn) return renderQueue;
            return renderQueue + 1;
        }
        private Material GetMaterial(ref MaterialKey materialKey)
        {
            if (!material) return null;
            int renderQueue = GetOnTopRenderQueue(materialKey.renderQueue);
            if (!forceSameRenderQueue || material.renderQueue == renderQueue) return material;
            if (!materialMapBaseMatConfirmedThisFrame) ConfirmBaseMat();
            Material result;
            if (materialMap.TryGetValue(materialKey, out result)) return result;

            result = MaterialUtil.Clone(material);
            result.hideFlags |= HideFlags.DontSave;
            if (forceSameRenderQueue) result.renderQueue = renderQueue;
            if (materialKey.texture) result.SetTexture(projectorMaskPropertyName, materialKey.texture);

            materialMap.Add(materialKey, result);
            return result;
        }

        //full validation of materialMap/materialMapBaseMat syncing, including shader keywords (not just the played-with material).
        //this variant is optimized for use with pre-processed materials. (only does comparison against the stored clone)
        private void ConfirmBaseMat()
        {
            materialMapBaseMatConfirmedThisFrame = true;
            bool changed = materialMapBaseMat != material ||
                    (material && !ArraysEqual(materialMapBaseMatClone.shaderKeywords, material.shaderKeywords));
            if (changed)
            {
                DestroyMaterialClones();
                materialMap.Clear();
                materialMapBaseMat = material;
                materialMapBaseMatClone = MaterialUtil.Clone(material);
            }
        }

        private bool ArraysEqual(string[] a, string[] b)
        {
            int length = a.Length;
            if (length != b.Length) return false;
            for (int i = 0; i < length; i++)
            {
                if (a[i] != b[i]) return false;
            }
            return true;
        }

        internal bool UsesSecondaryTarget(Material mat)
        {
            bool result;
            if (!usesSecondaryTarget.TryGetValue(mat, out result))
            {
                result = System.Array.IndexOf(mat.shaderKeywords, "PIXEL_FORMAT_SPLIT_SEPARATE") != -1;
                usesSecondaryTarget.Add(mat, result);
            }
            return result;
        }

        private void DestroyMaterialClones()
        {
            SceneHelper.Destroy(materialMapBaseMatClone);
            foreach (Material mat in materialMap.Values) SceneHelper.Destroy(mat);
        }

        void OnDestroy()
        {
            DestroyMaterialClones();
            int projectorRendererCount = projectorRenderers.Count;
            for (int i = 0; i < projectorRendererCount; i++) projectorRenderers[i].Cleanup();
            projectorRenderers = null;
            targetToProjectorMap = null;
            meshRendererList = null;
            material = null;
            targetsRoot = null;
            specificTargets = null;
            specificUITargets = null;
            cameraFilter = null;
            parentOnTargetAutoConfig = null;
            usesSecondaryTarget.Clear();
        }

        void Update()
        {
            if (findTargetsDynamically || needInitialTargets)
            {
                FindTargets(targetsRoot.Obj as GameObject);
                needInitialTargets = false;
            }
            CalculateMatrices();
            materialMapBaseMatConfirmedThisFrame = false;
            int projectorRendererCount = projectorRenderers.Count;
            for (int i = 0; i < projectorRendererCount; i++) projectorRenderers[i].DrawProjector(DrawContent);
        }

        private void CalculateMatrices()
        {
            Matrix4x4 p;
            if (!orthographic)
                p = Matrix4x4.Perspective(fieldOfView, aspectRatio, nearClipPlane, farClipPlane);
            else
            {
                float os = orthographicSize;
                float osAR = os * aspectRatio;
                p = Matrix4x4.Ortho(-osAR, osAR, -os, os, nearClipPlane, farClipPlane);
            }
            Matrix4x4 t = Matrix4x4.TRS(new Vector3(0.5f, 0.5f, 0f), Quaternion.identity, new Vector3(-0.5f, -0.5f, 0.49995f));
            Matrix4x4 g = !allowScaling ? Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse : transform.worldToLocalMatrix;
            projectorMatrix = t * p * g;
            frustumPlanes = GeometryUtility.CalculateFrustumPlanes(p * zNegateMatrix * g);
            Vector3 biasDir = !biasInCameraDirection ? transform.forward : GetCamDirection();
            zBiasMatrix = Matrix4x4.TRS(biasDir * zBias, Quaternion.identity, Vector3.one);
        }

        private Vector3 GetCamDirection()
        {
            Camera cam = cameraFilter;
            if (!cam)
            {
                cam = Camera.main;
                if (!cam || (ignoreLayers & cam.cullingMask) == 0)
                {
                    foreach (Camera c in Camera.allCameras)
                    {
                        if ((ignoreLayers & c.cullingMask) != 0)
                        {
                            cam = c;
                            break;
                        }
                        if (!cam) cam = c;
                    }
                }
            }
            return cam ? cam.transform.forward : transform.forward;
        }

        private bool CanProjectOnto(Object target, bool assumeStateMayChange = false)
        {
            if (!material) return false;

            Renderer r = target as Renderer;
            bool isRenderer = r;
            GameObject gameObject;
            Graphic g = null;
            if (isRenderer) gameObject = r.gameObject;
            else
            {
                g = target as Graphic;
                if (!g) return false;
                gameObject = g.gameObject;
            }
            if (!assumeStateMayChange)
            {
                if ((ignoreLayers & (1 << gameObject.layer)) != 0) return false;
                bool enabled = gameObject.activeInHierarchy && (!isRenderer ? g.enabled : r.enabled),
                    s = !enabled ? projectOntoInactiveRenderers : projectOntoActiveRenderers;
                if (!s) return false;
            }

            MeshFilter meshFilter=!isRenderer? null : gameObject.GetComponent<MeshFilter>();
            Mesh mesh;
            if (!isRenderer || !meshFilter) //RN we don't take into account static batching. (meshes aren't available in a readable state at runtime)
            {
                if (!projectOntoSkinnedMeshes) return false;
                if (isRenderer)
                {
                    SkinnedMeshRenderer smr = gameObject.GetComponent<SkinnedMeshRenderer>();
                    if (!smr) return false;
                    mesh = smr.sharedMesh;
                }
                else mesh = null;
            }
            else mesh = meshFilter.sharedMesh;

            if (isRenderer && !mesh) return false;

            if (!ignoreTheIgnoreProjectorTag)
            {
                if (isRenderer)
                {
                    Material[] mats = r.sharedMaterials; int subMeshCount = Mathf.Min(mesh.subMeshCount, mats.Length);
                    for (int j = 0; j < subMeshCount; j++)
                    {
                        Material m = mats[j];
                        if (m && m.GetTag("IgnoreProjector", false).ToLower() == "true") return false;
                    }
                }
                else
                {
                    Material m = g.material;
                    if (m && m.GetTag("IgnoreProjector", false).ToLower() == "true") return false;
                }
            }

            return true;
        }

        private void FindTargets(GameObject targetsRoot)
        {
            //find targets
            if (!targetsRoot && specificTargets.Length == 0 && specificUITargets.Length == 0)
            {
                for (Transform search = transform; search; search = search.parent)
                {
                    GameObject g = search.gameObject;
                    //layermask
                    if ((ignoreLayers & (1 << g.layer)) != 0) continue;
                    Renderer rs;
                    if (CanProjectOnto(!(rs = search.GetComponent<Renderer>()) ? search.GetComponent<Renderer>() : rs))
                    {
                        targetsRoot = g;
                        break;
                    }
                }
                if (!targetsRoot)
                {
                    float shortestDistSqr = float.MaxValue;
                    Vector3 center = transform.position + transform.forward * (nearClipPlane + farClipPlane) * 0.5f;
                    foreach (Renderer rs in Object.FindObjectsOfType<Renderer>())
                    {
                        GameObject g = rs.gameObject;
                        if (CanProjectOnto(rs))
                        {
                            Bounds b = rs.bounds;
                            float d = (b.center - center).sqrMagnitude;
                            if (d < shortestDistSqr) { shortestDistSqr = d; targetsRoot = g; }
                        }
                    }
                    foreach (Graphic ug in Object.FindObjectsOfType<Graphic>())
                    {
                        GameObject g = ug.gameObject;
                        if (CanProjectOnto(ug))
                        {
                            float d = (ug.rectTransform.position - center).sqrMagnitude;
                            if (d < shortestDistSqr) { shortestDistSqr = d; targetsRoot = g; }
                        }
                    }
                    if (targetsRoot) for (Transform search = targetsRoot.transform.parent; search; search = search.parent) //for the chosen object, we still need to get it's parents
                        {
                            GameObject g = search.gameObject;
                            //layermask
                            if ((ignoreLayers & (1 << g.layer)) != 0) continue;
                            Renderer rs;
                            if (CanProjectOnto(!(rs = search.GetComponent<Renderer>()) ? search.GetComponent<Renderer>() : rs)) targetsRoot = g;
                        }
                }
                if (targetsRoot) this.targetsRoot.Obj = targetsRoot; else this.targetsRoot.Obj = gameObject;
            }
            meshRendererList.Clear();
            int color = 0;
            if (targetsRoot)
            {
                int currentCount = meshRendererList.Count;
                meshRendererList.AddRange(targetsRoot.GetComponentsInChildren<Renderer>(projectOntoInactiveRenderers));
                meshRendererList.AddRange(targetsRoot.GetComponentsInChildren<Graphic>(projectOntoInactiveRenderers));
                color += meshRendererList.Count == currentCount ? 0 : 1;
            }
            int current = meshRendererList.Count;
            meshRendererList.AddRange(specificTargets);
            meshRendererList.AddRange(specificUITargets);
            color += meshRendererList.Count == current ? 0 : 1;
            if (color > 1) meshRendererList.RemoveDuplicates();

            //filter. (likely special case)
            int listCount = meshRendererList.Count;
            for (int i = listCount - 1; i >= 0; i--)
            {
                if (!CanProjectOnto(meshRendererList[i], !findTargetsDynamically))
                {
                    meshRendererList.RemoveAt(i);
                }
            }

            //remove renderers that don't apply to the current projection set.
            for (int i = projectorRenderers.Count - 1; i >= 0; i--)
            {
                ProjectorRenderer r = projectorRenderers[i];
                if (meshRendererList.IndexOf(r.target) == -1)
                {
                    projectorRenderers.RemoveAtFast(i);
                    if (r.target) targetToProjectorMap.Remove(r.target);
                    else
                    {
                        foreach (KeyValuePair<Object, ProjectorRenderer> a in targetToProjectorMap)
                        {
                            if (a.Value == r)
                            {
                                targetToProjectorMap.Remove(a.Key);
                                break;
                            }
                        }
                    }
                    r.Cleanup();
                }
            }

            //build new.
            for (int i = 0, listCount2 = meshRendererList.Count; i < listCount2; i++)
            {
                Object target = meshRendererList[i];
                if (targetToProjectorMap.ContainsKey(target)) continue;
                ProjectorRenderer proRenderer = new ProjectorRenderer(target, this);
                projectorRenderers.Add(proRenderer);
                targetToProjectorMap.Add(target, proRenderer);
            }
        }

        void Start()
        {
            transform = base.transform;
            zNegateMatrix[10] = -1f;
        }
    }
}
