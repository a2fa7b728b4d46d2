using System;

using UnityEngine;

[System.Serializable]
public class segmentDataObject
{
	public Texture2D[] segmentTextures;

	public String segmentName;

	public int offsetRange;

}

[System.Serializable]
public class segmentInfo
{
	public int choice;
	public int offset;

}

/// <summary>
/// Holds the face parts and builds a 32x32 texture from the chosen variants, their offsets and the
/// shade.
/// </summary>
[System.Serializable]
public class faceScript : MonoBehaviour 
{
	public Texture2D mainTexture;
	public segmentDataObject[] segmentData;

	public int[] segments;
	public int[] segmentOffsets;

	public Color hue;

	void Start () {

		//Make the animation loop
		animation.wrapMode = WrapMode.Loop;

		//Initialize the hueshift
		hue.r = 1;
		hue.g = 1;
		hue.b = 1;

		//Create a new texture for player
		mainTexture = new Texture2D(32, 32, TextureFormat.ARGB32, false);
		mainTexture.filterMode = FilterMode.Point;

		//Put the texture onto the renderer
		((Renderer)GetComponentInChildren(typeof(Renderer))).material.SetTexture("_MainTex", mainTexture);

		RebuildFace();

	}

	void Update () {

	}

	public void fixedUpdate()
	{

	}

	public void RebuildFace()
	{
		int x;

		// Start from a clear texture, so no earlier variant or shade is left under the new layers.
		mainTexture.SetPixels(new Color[mainTexture.width * mainTexture.height]);

		for(x = 0; x < segmentData.GetLength(0); ++x)
		{
			// Each layer is blended over the previous one in array order, so later segments cover
			// earlier ones.
			copyFromTextureToTexture(0, segmentOffsets[x], segmentData[x].segmentTextures[segments[x]], mainTexture);

		}

		hueTintFace(hue.r, hue.g, hue.b, mainTexture);

		mainTexture.Apply();
	}

	public void copyFromTextureToTexture(int oX, int oY, Texture2D sourceTexture, Texture2D targetTexture)
	{
	float sourceAlpha;

		Color overlayedColor;

		for(int y = 0; y < sourceTexture.height; ++y)
		{
			for(int x = 0; x < sourceTexture.width; ++x)
			{

				sourceAlpha = sourceTexture.GetPixel(x, y + oY).a;

				overlayedColor = (sourceTexture.GetPixel(x + oX, y + oY) * sourceAlpha) 
               + (targetTexture.GetPixel(x, y) * (1 - sourceAlpha));

		 		// Alpha is forced to 1 so the result stays opaque.
		 		overlayedColor.a = 1f;

				targetTexture.SetPixel(x, y, overlayedColor);
			}
		}

	}

	public void setSegment(int segment, int n)
	{
		// Adds the count once, so only values down to -count wrap correctly.
		if(n < 0) n = n + segmentData[segment].segmentTextures.GetLength(0);
		segments[segment] = n % segmentData[segment].segmentTextures.GetLength(0);

		RebuildFace();
	}
	public int getSegment(int n)
	{
		return segments[n];

	}

	public int getSegmentOffset(int n)
	{
		return segmentOffsets[n];

	}

	public void setSegmentOffset(int segment, int n)
	{
		if(n > segmentData[segment].offsetRange) return;
		if(n < -segmentData[segment].offsetRange) return;

		segmentOffsets[segment] = n;

		RebuildFace();
	}

	//Hue methods

	public void hueTintFace(float r, float g, float b, Texture2D targetTexture)
	{

		Color original;

		Color tinted;

		for(int y = 0; y < targetTexture.height; ++y)
		{
			for(int x = 0; x < targetTexture.width; ++x)
			{
				original = targetTexture.GetPixel(x, y);

				tinted = original;

				tinted.r = original.r * hue.r;
				tinted.g = original.g * hue.g;
				tinted.b = original.b * hue.b;

				// Dark channels take the tint while bright channels keep their own value, e.g. a
				// channel of 0.5 with hue 0.5 gives 0.375, and a channel of 1 stays 1.
				tinted.r = (tinted.r * (1 - original.r)) + (original.r * original.r);
				tinted.g = (tinted.g * (1 - original.g)) + (original.g * original.g);
				tinted.b = (tinted.b * (1 - original.b)) + (original.b * original.b);

				targetTexture.SetPixel(x, y, tinted);

			}

		}

	}

}
