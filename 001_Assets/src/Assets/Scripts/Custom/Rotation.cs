/*
 * Spins rotatedObject around z by rotationStep degrees once every 1/rotationRate seconds, for as
 * long as the component lives. For example, a step of 10 and a rate of 4 turn it 10 degrees every
 * 0.25 seconds, which is 40 degrees per second.
 */
using UnityEngine;
using System.Collections;

namespace ContainerScripts
{
    public class Rotation : MonoBehaviour
    {
        public GameObject rotatedObject;
        public float rotationStep;
        public float rotationRate;

        private void Start()
        {
            StartCoroutine(DoRotation(rotationStep, 1f / rotationRate));
        }

        private IEnumerator DoRotation(float rotationStep, float delay)
        {
            while (true)
            {
                yield return new WaitForSeconds(delay);
                rotatedObject.transform.Rotate(0f, 0f, rotationStep);
            }
        }
    }

}
