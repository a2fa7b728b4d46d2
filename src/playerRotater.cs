/*
 * Component with a stored mouse x position and empty Start and Update.
 */
using System;

using UnityEngine;

[System.Serializable]
public class playerRotater : MonoBehaviour
{

	private int lastMousePosX = 0;

	void Start () {
		
	}

	void Update () {
		
	}

}
