using UnityEngine;
using System.Collections;


namespace Ixviro.V1_1
{
    /**
     * Wraps Coroutines dealing with specific Unity Animation behavior.
     */
    public static class AnimationCoroutine
    {
        /**
         * Wait until the Animation with the specified name has started.
         */
        public static CoroutineHandle WaitForStart(Animator animator, string animationName)
        {
            return UpdateMgr.Inst.StartSequence(DoWaitForAnimationStart(animator, animationName));
        }

        private static IEnumerator DoWaitForAnimationStart(Animator animator, string animationName)
        {
            while (animator && !animator.GetCurrentAnimatorStateInfo(0).IsName(animationName))
            {
                yield return null;
            }
        }
    }
}
