/*
 * Serializable holder for a single array of vertex positions.
 */
using UnityEngine;



[System.Serializable]
public class VertexData
{
	public Vector3[] permaVerts;
	
}
