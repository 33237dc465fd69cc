/*
 * On start, adds the scene at build index 2 to the scenes already loaded.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameScene : MonoBehaviour
{
    private void Start()
    {
	    Application.LoadLevelAdditive(2);
    }
}
