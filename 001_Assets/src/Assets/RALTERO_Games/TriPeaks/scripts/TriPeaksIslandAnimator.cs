using System;
using System.Collections.Generic;
using UnityEngine;

using Ixviro.V1_0;

/**
 * Animates the color of the Sprite Renderer to help illustrate the unlocking/locking of the island levels.
 */
public class TriPeaksIslandAnimator : MonoBehaviour
{
    /** The shader material to set the sprites to when the island is locked. */
    public Shader lockedShader;

    /** The default sprite shader. */
    public string unlockedShaderName = "2d/WorldSpace Sprite Albedo";

    /** 
     * The property name on the shader component that contains the rgba color used to tint the sprite. 
     * Required for the popin function.
     */
    public string lockedShaderColorPropertyName = "_TintAndDesaturation";

    /** Cache for the sprite components in the sprite animator such that lookup is a dictionary. */
    private Dictionary<int, Renderer> rendererDict;

    /** Cache for the unlocked materials in the sprite animator (copies are done when locked). */
    private Dictionary<int, Material> unlockedMaterialDict;

    /** Cache for the locked materials in the sprite animator such that lookup is a dictionary. */
    private Dictionary<int, Material> lockedMaterialDict;

    /** Cache a list of the new locked materials so this can be cleaned up later. */
    [System.NonSerialized]
    public List<Material> newLockedMaterials;

    /** Cache a list of the original unlocked materials so this can be cleaned up later. */
    [System.NonSerialized]
    public List<Material> unlockedMaterials;

    /** Flag for generating locked materials lazily at either Start() or Locked() whichever comes first. */
    private bool materialsGenerated = false;

    /** Controls how long the popin effect lasts. */
    public float popinDuration = 2.0f;
    
    
    private void Awake()
    {
	    rendererDict = new Dictionary<int, Renderer>();
	    unlockedMaterialDict = new Dictionary<int, Material>();
	    newLockedMaterials = new List<Material>();
	    unlockedMaterials = new List<Material>();
    }

    /** Late binding to the unlocked sprites. */
    private void Start()
    {
	    if (!materialsGenerated)
	    {
		    GenerateLockedMaterials();
	    }
    }

	
    /**
     * In this case, we want to make sure that locked sprites are grayed out consistently. But if a commercial artist
     * wants to change the art assets, they'll have to check themselves that all of the materials have been properly
     * instatiated so that none fall through.
     * 
     * We needed to do this because otherwise the shader colors of the sprites collided and shifted to a 
     * different color than what was expected.
     * 
     * In addition, we take care of dynamically unloading these locked materials when the scene is changed so that they
     * don't pile up.
     */
    private void GenerateLockedMaterials()
    {
	    materialsGenerated = true;
	    Renderer[] allRenderers = this.gameObject.GetComponentsInChildren<Renderer>(true);

	    foreach (Renderer renderer in allRenderers)
	    {
		    Material material = renderer.sharedMaterial;
		    if (material == null)
		    {
			    continue;
		    }

			Shader rendererShader = material.shader;
		    if (rendererShader == null)
		    {
			    continue;
		    }

			string shaderName = rendererShader.name;

		    int key = renderer.gameObject.GetInstanceID();
		    if (shaderName == this.unlockedShaderName)
		    {
			    this.rendererDict[key] = renderer;
			    Material value = renderer.sharedMaterial;
			    this.unlockedMaterialDict[key] = value;
			    this.unlockedMaterials.Add(value);
		    }
	    }

	    this.lockedMaterialDict = new Dictionary<int, Material>();

        foreach (KeyValuePair<int, Renderer> rendererPair in this.rendererDict)
	    {
		    int key = rendererPair.Key;
		    if (this.unlockedMaterialDict.ContainsKey(key))
		    {
				Material original = this.unlockedMaterialDict[key];
				Material newMat = new Material(this.lockedShader);
                newLockedMaterials.Add(newMat);

                // reference the unlocked material texture
                newMat.mainTexture = original.mainTexture;
                
			    
				this.lockedMaterialDict.Add(key, newMat);
		    }
	    }
    }

    /**
     * Clean up on destroy and level unload.
     */
    private void OnDestroy()
    {
	    if (this.newLockedMaterials != null)
	    {
			int icount = this.newLockedMaterials.Count;
		    for (int i = 0; i < icount; i++)
		    {
				GameObject.Destroy(this.newLockedMaterials[i]);
		    }	
	    }
	    
	    this.newLockedMaterials = null;
    }

	/**
	 * Lock all of the sprites in this object.
	 */
	public void Lock(Dispatcher sender)
    {
	    if (this.lockedShader == null)
	    {
		    Debug.LogWarning("TriPeaksIslandAnimator requires lockedShader to be set");
		    return;
	    }
	    
	    if (!materialsGenerated)
	    {
		    GenerateLockedMaterials();
	    }
	    
	    if (this.lockedMaterialDict != null)
	    {
			setMaterial(lockedMaterialDict, true);
		}
	}
	
	/**
	 * Remove any locking and reveal the original materials.
	 */
    public void Unlock( Dispatcher sender )
    {
	    this.setMaterial(this.unlockedMaterialDict, false);
    }

    /**
     * Begin popin animation after a delay. This will also lock the sprite first before animating it from transparent
     * to opaque.
     */
    public void Popin(Dispatcher sender)
    {
        this.Lock(sender);
	    UpdateMgr.Inst.StartSequence(this.gameObject, this.DoPopin(), SequenceType.Normal, false);
    }

    private System.Collections.IEnumerator DoPopin()
	{
		float time = 0.0f;
        
        while (time < this.popinDuration)
		{
			foreach (KeyValuePair<int, Material> materialPair in this.lockedMaterialDict)
			{
                Material lockedMat = materialPair.Value;
				Color col = lockedMat.GetColor(this.lockedShaderColorPropertyName);
				float alpha = MathUtil.RescaleClamped(this.popinDuration - time, this.popinDuration, 0.0f, 1.0f, 0.0f);
				col.a = alpha;
		        lockedMat.SetColor(this.lockedShaderColorPropertyName, col);
			}
			
			time += RealTime.DeltaTime;
			yield return null;
		}
		
		this.Unlock(null);
	}

    /**
     * Takes the given map of materials and looks up the attached renderer components by instance id
     */
    private void setMaterial(Dictionary<int, Material> materialDict, bool resetAlpha = false)
    {
	    foreach (KeyValuePair<int, Renderer> rendererPair in this.rendererDict)
	    {
		    int key = rendererPair.Key;
		    Renderer tmpRenderer = rendererPair.Value;
		    if (materialDict.ContainsKey(key))
		    {
				tmpRenderer.sharedMaterial = materialDict[key];
				if (resetAlpha == true)
				{
					Color col = tmpRenderer.sharedMaterial.GetColor(lockedShaderColorPropertyName);
					col.a = 1f;
					tmpRenderer.sharedMaterial.SetColor(lockedShaderColorPropertyName, col);
				}
				
		    }
		    else
		    {
			    Debug.LogWarning("TriPeaksIslandAnimator cannot find material to set");
		    }
	    }
    }
}
