/*
 * Moves a tiki board marker onto an island panel's locator on the world map, hopping in an arc
 * when the island changes. Show runs DoShow through UpdateMgr, which waits on MoveTiki. MoveTiki
 * reparents the marker to the panel's locator, compares the panel with curIslandPanel to decide
 * whether to animate, and starts DoMoveTiki. The handle of that sequence is kept in moveTikiCoro
 * so OnDestroy can stop it. Only the first instance becomes Inst; later ones just log a warning.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;


using MiniJSON;

// TikiBoardController controls the TikiBoard animation
public class TikiBoardController : Ixviro.V1_1.AutoUnparentOnPrefabInstanceUnload
{
    //Instance
    public static TikiBoardController Inst;

    public GameObject tikiBoardPanel;
    [HideInInspector]
    public WorldMapIslandPanel curIslandPanel;

    /// <summary>
    /// Handle of the latest movement sequence; a new MoveTiki call overwrites it without stopping
    /// the earlier one.
    /// </summary>
    CoroutineHandle moveTikiCoro;

    public Vector3 defaultPos = Vector3.zero;
    public Vector3 defaultScaling = Vector3.one;

    public float initialJumpHeight = 20f;

    /// <summary>
    /// Compared against a squared distance (see DoMoveTiki), so these bounds are in squared units,
    /// not plain distances.
    /// </summary>
    public float minDistance = 750;
    public float maxDistance = 2250;

    public float minJumpTime = 1f;
    public float maxJumpTime = 1.5f;

    public float jumpHeight = 15;

    public float jumpFinishWaitTime = .3f;

    void Awake()
    {
        if(Inst == null)
        {
            Inst = this;
        } else 
        {
            Debug.LogWarning("There is already an instance of TikiBoardController!");
        }
    }

	void OnDestroy()
	{
		if(Inst == this)
		{
			Inst = null;
		}

        if(UpdateMgr.Inst)
        {
            UpdateMgr.Inst.StopSequence(moveTikiCoro, true);
        }
	}

    public CoroutineHandle Show(WorldMapIslandPanel islandPanel_)
    {
        if(islandPanel_ == null)
        {
            if(tikiBoardPanel)
                tikiBoardPanel.SetActive(false);
            
            Debug.Log("level node is null");
            return null;
        }



        return UpdateMgr.Inst.StartSequence(DoShow(islandPanel_), SequenceType.Normal, true);
    }

    private IEnumerator DoShow(WorldMapIslandPanel islandPanel_)
    {
        CoroutineHandle movingTikiCo = null;
        if(islandPanel_)
        {
            movingTikiCo = MoveTiki(islandPanel_); 
        }

        if(movingTikiCo != null)
        {
            yield return movingTikiCo;
        }
    }

    public CoroutineHandle MoveTiki(WorldMapIslandPanel islandPanel_)
    {
        if(islandPanel_ == null)
        {
            TPL.Warn("Island Panel is null", TPL.Topic.NONE, false);
            return null;
        }

        if(tikiBoardPanel == null)
        {
            TPL.Warn("tikiBoard Panel is null", TPL.Topic.NONE, false);
            return null;
        }

        if(!tikiBoardPanel.activeSelf)
        {
            tikiBoardPanel.SetActive(true);
        }

        // If the panel is still not active in the hierarchy (an inactive ancestor), forgetting the
        // current island makes the next visible move treated as a first appearance.
        if(!tikiBoardPanel.activeInHierarchy)
        {
            curIslandPanel = null;
        }

        if(islandPanel_ != null
           && islandPanel_.tikiBoardLocator != null)
        {
            transform.SetParent(islandPanel_.tikiBoardLocator.GetComponent<RectTransform>());
        }

        Vector3 parentGlobalPos = transform.parent.position;

        bool needAnimation_ = false;
        // First placement: start initialJumpHeight above the target and hop down, e.g. locator
        // y=100 gives a start y of 120.
        if(curIslandPanel == null)
        {
            transform.position = new Vector3(parentGlobalPos.x, parentGlobalPos.y + initialJumpHeight, parentGlobalPos.z);
            needAnimation_ = true;
        }
        else if(curIslandPanel != islandPanel_)
        {
            // Same island as before leaves needAnimation_ false, so DoMoveTiki just snaps into
            // place.
            needAnimation_ = true;
        }

        curIslandPanel = islandPanel_;

        moveTikiCoro = UpdateMgr.Inst.StartSequence(DoMoveTiki(needAnimation_), SequenceType.Normal, true);
        return moveTikiCoro;
    }

    private IEnumerator DoMoveTiki(bool needAnimation_)
    {
        Vector3 parentGlobalPos = transform.parent.position;

        if(!needAnimation_)
        {
            // The snap path offsets by defaultPos, while the animated path ends at localPosition
            // zero.
            transform.position = parentGlobalPos + defaultPos;
            transform.localScale = defaultScaling;

            transform.localRotation = Quaternion.identity;

            yield break;
        }

        transform.localScale = defaultScaling;
        transform.localRotation = Quaternion.identity;

        Vector3 startPos = transform.position;

        // Squared 2D distance; converting to Vector2 drops the z difference.
        float dist = Vector2.SqrMagnitude(startPos - parentGlobalPos);
        float jumpTime = MathUtil.RescaleClamped(dist, minDistance, maxDistance, minJumpTime, maxJumpTime);

        // Lets lerp advance by 1 over jumpTime seconds, e.g. jumpTime 1.25 gives inv 0.8 per
        // second.
        float inv = 1/jumpTime;

        float lerp = 0;
        while(lerp < 1)
        {

            // The target is read from the parent every frame, so the hop follows a parent that
            // moves mid-jump.
            Vector3 lerpVec = Vector3.Lerp(startPos, transform.parent.position, lerp);
            // Sine arc is 0 at both ends and peaks at lerp 0.5, e.g. 15 units above the straight
            // line with the default jumpHeight.
            float curJumpHeight = jumpHeight * Mathf.Sin(lerp * Mathf.PI);
            lerpVec.y += curJumpHeight;
            transform.position = lerpVec;

            yield return null;
            lerp += Time.deltaTime * inv;
        }

        Jukebox.Inst.PlaySFX("SFX_jump_land", 1);

        transform.localPosition = Vector3.zero;
        transform.localScale = defaultScaling;

        transform.localRotation = Quaternion.identity;

        // The sequence ends only after this pause, so a caller yielding on the handle resumes
        // jumpFinishWaitTime after landing.
        yield return new WaitForSeconds(jumpFinishWaitTime);

    }


}
