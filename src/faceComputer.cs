/*
 * Runs an in-world character editor drawn onto a 128×128 texture on the "computer" object. Each
 * frame, Update reads the scroll wheel and raycasts the mouse into texture pixels. It clears the
 * screen and redraws one slider row per face segment plus a shade row, offset dots, and
 * load/save/randomize buttons. Clicks and scrolls are sent to the faceScript on faceObject, which
 * rebuilds the face texture. All drawing alpha-blends small atlas regions onto the screen texture,
 * and one Apply call uploads the result at the end of the frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

[System.Serializable]
public class faceComputer : MonoBehaviour
{
    /// <summary>
    /// Index of the segment row last hovered; it picks which segment the scroll wheel offsets and
    /// where the offset dots are drawn.
    /// </summary>
    private int editingSegment;
    private int maxSegments = 5;

	private bool alwaysface;

    private bool screenUpdated = true;
    /// <summary>
    /// Set when a click changes a slider; the next frame skips updating screenY once and clears it.
    /// </summary>
    private bool segmentLocked;

	private int screenX = 0;
	private int screenY = 0;

	private Texture2D screenTexture;

	public Texture2D pointerTexture;
	public Texture2D screenOverlayTexture;
	public Texture2D progressBarTexture;
	public Texture2D markerTexture;
	public Texture2D buttonTextures;

	public Camera playerCamera;

	public GameObject faceObject;

	private int lastMousePosX = 0;

	private bool movingPlayer;
	private float newRotation;

	public bool scrolledUp;
	public bool scrolledDown;

	/// <summary>
	/// Vertical pitch of the slider rows in screen pixels; row x sits at 8 + 10x.
	/// </summary>
	private int segmentHeight = 10;

	public Texture2D font;
	private int fontHeight = 6;

	public String[] saveSlots;

	public String importSlot;

	public Texture2D loadTexture;

	public int hej;

	/// <summary>
	/// maxSegments is read from the face's segment count, so Start must run before
	/// setEditingSegment can wrap indices correctly.
	/// </summary>
	void Start () {

		//Create the texture used for the screen
		screenTexture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
		screenTexture.filterMode = FilterMode.Point;

		//Put the texture onto the screen
		renderer.material.SetTexture("_MainTex", screenTexture);
		
		//Get the number of segments from the player script
		maxSegments = ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData.GetLength(0);

	}
	void Update () {

		int x = 0;

		int y = 0;

		//Keep track of mouse scroll
		if(scrolledUp) scrolledUp = false;

		if(scrolledDown) scrolledDown = false;

		if(Input.GetAxis("Mouse ScrollWheel") > 0)
		{
			scrolledUp = true;

		}
		else if(Input.GetAxis("Mouse ScrollWheel") < 0)
		{
			scrolledDown = true;

		}

		//Get the place on the screen we're looking at

		RaycastHit hit;

        // When nothing is hit, hit.transform stays null and the whole block below is skipped.
        Physics.Raycast(playerCamera.ScreenPointToRay(Input.mousePosition), out hit);

        if(hit.transform)
        {
			if (hit.transform.name == "computer")
			{

                // Converts the hit UV to screen pixels, with y flipped so 0 is the top row, e.g. u
                // 0.5 on a 128-wide texture gives 64, and v 0.25 gives y 96.
                screenX = (int)(hit.collider.gameObject.renderer.material.mainTexture.width * hit.textureCoord.x);

                if (!segmentLocked) screenY = (int)(hit.collider.gameObject.renderer.material.mainTexture.height - hit.collider.gameObject.renderer.material.mainTexture.height * hit.textureCoord.y);

                else segmentLocked = false;

            }

			if(hit.transform.name == "player")
			{
                //Start the rotation
                if (Input.GetMouseButtonDown(0)) movingPlayer = true;

			}

		}

		if(movingPlayer)
		{
			// Dragging left turns the face, at half a degree per pixel, e.g. a 20-pixel move left
			// in one frame adds 10 degrees.
			newRotation = faceObject.transform.eulerAngles.y + (lastMousePosX - Input.mousePosition.x) / 2;

			Vector3 tempRot = faceObject.transform.eulerAngles;
			tempRot.y = newRotation;
			faceObject.transform.eulerAngles = tempRot;

			if(Input.GetMouseButtonUp(0)) movingPlayer = false;

		}

		// Stored every frame, even when not dragging, so the first drag frame measures from the
		// previous position instead of a stale one.
		lastMousePosX = (int)Input.mousePosition.x;

		//Draw the computer screen now

		fillTexture(screenTexture, (new Color(0.207f, 0.286f, 0.341f)));

		float currSegment;
		float maxSegment;

		// The loop runs one step past the segment count; that extra step draws the shade slider
		// below the segment rows.
		for(x = 0; x < ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData.GetLength(0) + 1; ++x)
		{
			if(x == ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData.GetLength(0))
			{
				//Do a RGB slider
				
				//Draw label
				drawText(8, 8 + segmentHeight * x, "shade");

				//Draw slider bar
				drawProgressLine(43, 12 + segmentHeight * x, (int)(58 * ((faceScript)faceObject.GetComponent(typeof(faceScript))).hue.r), screenTexture);

				//Draw progress bar
				copyFromTextureToTexture(40, 8 + segmentHeight * x, progressBarTexture, screenTexture);

				//If we hover over the line and state the lastmousepos
				if(screenY > segmentHeight * x + 4  && screenY < segmentHeight * x + 15 && screenX > 0 && screenX < 127 && !movingPlayer)
				{
					// Blending the same translucent bar again over itself makes it more opaque,
					// which marks the hovered row.
					copyFromTextureToTexture(40, 8 + segmentHeight * x, progressBarTexture, screenTexture);
					copyFromTextureToTexture(40, 8 + segmentHeight * x, progressBarTexture, screenTexture);

					if(Input.GetMouseButton(0))
					{
						//Set RGB to this value
						((faceScript)faceObject.GetComponent(typeof(faceScript))).hue.r = capValue((screenX - 42) / 58.0f, 0, 1);
						((faceScript)faceObject.GetComponent(typeof(faceScript))).hue.g = capValue((screenX - 42) / 58.0f, 0, 1);
						((faceScript)faceObject.GetComponent(typeof(faceScript))).hue.b = capValue((screenX - 42) / 58.0f, 0, 1);
						((faceScript)faceObject.GetComponent(typeof(faceScript))).RebuildFace();

						segmentLocked = true;
					}
				}
			}
			else
			{

				//Draw all the segments and signify the hover

				currSegment = ((faceScript)faceObject.GetComponent(typeof(faceScript))).segments[x];
				maxSegment = ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData[x].segmentTextures.GetLength(0);

			
				// Filled length is 58 pixels times choice over last index, e.g. choice 2 of 5
				// textures gives 29 pixels.
				drawProgressLine(43, 12 + segmentHeight * x, (int)(58 * (currSegment / (maxSegment - 1))), screenTexture);

				//Draw progress bar
				copyFromTextureToTexture(40, 8 + segmentHeight * x, progressBarTexture, screenTexture);

				//Draw descriptor
				drawText(8, 8 + segmentHeight * x, ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData[x].segmentName);

				//If we hover over the line and state the lastmousepos
				if(screenY > segmentHeight * x + 4  && screenY < segmentHeight * x + 15 && screenX > 0 && screenX < 127 && !movingPlayer)
				{
					copyFromTextureToTexture(40, 8 + segmentHeight * x, progressBarTexture, screenTexture);
					copyFromTextureToTexture(40, 8 + segmentHeight * x, progressBarTexture, screenTexture);

					setEditingSegment(x);

					Debug.Log((capValue(screenX, 42, 100) - 42) / (66.0f / maxSegment));

					if(Input.GetMouseButton(0)) 
					{
						((faceScript)faceObject.GetComponent(typeof(faceScript))).setSegment(getEditingSegment(), (int)capValue((screenX - 40) / (62.0f / maxSegment), 0, maxSegment - 1));

						segmentLocked = true;

					}

				}

			}

		}

		// offsetRange of the edited segment; 0 means the segment has no offsets and no dots are
		// drawn.
		int offsettable = ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData[editingSegment].offsetRange;

		if(offsettable != 0)
		{
			//Dots for all the offset locations
			for(y = 0; y <= offsettable*2; ++y)
			{
				// For range r, y runs 0 to 2r, one dot per offset from -r to r, spaced 4 pixels
				// and shifted up by 4·(r/2) with integer division.
				copyFromTextureToTexture(104, segmentHeight * getEditingSegment() + (y * 4) - 4 * (offsettable/2), buttonTextures, screenTexture, 48, 0, 16, 16);

				// The dot whose y minus range equals the current offset is blended three more
				// times to stand out, e.g. range 2 with offset 1 highlights y 3.
				if(y - ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData[editingSegment].offsetRange == ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentOffsets[editingSegment])
				{
					copyFromTextureToTexture(104, segmentHeight * getEditingSegment() + (y * 4) - 4 * (offsettable/2), buttonTextures, screenTexture, 48, 0, 16, 16);
					copyFromTextureToTexture(104, segmentHeight * getEditingSegment() + (y * 4) - 4 * (offsettable/2), buttonTextures, screenTexture, 48, 0, 16, 16);
					copyFromTextureToTexture(104, segmentHeight * getEditingSegment() + (y * 4) - 4 * (offsettable/2), buttonTextures, screenTexture, 48, 0, 16, 16);
				}

			}

		}

		//Check for scrolling up and down on the segments

		if(scrolledUp) ((faceScript)faceObject.GetComponent(typeof(faceScript))).setSegmentOffset(editingSegment, ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentOffsets[editingSegment]-1);

		// Scrolling down adds one to the offset and up subtracts one; setSegmentOffset ignores
		// values outside plus or minus offsetRange, so the offset stops at the ends.
		if(scrolledDown) ((faceScript)faceObject.GetComponent(typeof(faceScript))).setSegmentOffset(editingSegment, ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentOffsets[editingSegment]+1);

		//Draw the load save randomize buttons

		copyFromTextureToTexture(8, 8 * 9, buttonTextures, screenTexture, 0, 0, 16, 16);

		// The three buttons are 16×16 at y 72, drawn from atlas columns 0, 16 and 32; on hover
		// their name appears at x 68.
		if(screenX > 8 && screenX < 24 && screenY > 8 * 9 && screenY < 8 * 9 + 16 && !movingPlayer)
		{
			copyFromTextureToTexture(8, 8 * 9, buttonTextures, screenTexture, 0, 0, 16, 16);
			copyFromTextureToTexture(8, 8 * 9, buttonTextures, screenTexture, 0, 0, 16, 16);
			drawText(68, 8 * 9 + 4, "load");

			// Loading runs as a coroutine because the file request has to be yielded before its
			// texture exists.
			if(Input.GetMouseButtonDown(0) && !movingPlayer) 
				StartCoroutine(loadFileToTexture(((faceScript)faceObject.GetComponent(typeof(faceScript))).mainTexture, "output.png"));

        }

		copyFromTextureToTexture(28, 8 * 9, buttonTextures, screenTexture, 16, 0, 16, 16);

		if(screenX > 28 && screenX < 28 + 16 && screenY > 8 * 9 && screenY < 8 * 9 + 16 && !movingPlayer)
		{
			copyFromTextureToTexture(28, 8 * 9, buttonTextures, screenTexture, 16, 0, 16, 16);
			copyFromTextureToTexture(28, 8 * 9, buttonTextures, screenTexture, 16, 0, 16, 16);
			drawText(68, 8 * 9 + 4, "save");

			if(Input.GetMouseButtonDown(0) && !movingPlayer) saveTextureToFile(((faceScript)faceObject.GetComponent(typeof(faceScript))).mainTexture, "output.png");
		}

		copyFromTextureToTexture(8 * 6, 8 * 9, buttonTextures, screenTexture, 32, 0, 16, 16);

		if(screenX > 8 * 6 && screenX < 8 * 6 + 16 && screenY > 8 * 9 && screenY < 8 * 9 + 16 && !movingPlayer)
		{
			copyFromTextureToTexture(8 * 6, 8 * 9, buttonTextures, screenTexture, 32, 0, 16, 16);
			copyFromTextureToTexture(8 * 6, 8 * 9, buttonTextures, screenTexture, 32, 0, 16, 16);
			drawText(68, 8 * 9 + 4, "randomize");

			if(Input.GetMouseButtonDown(0)) randomizeFace();

		}

		// The overlay is drawn last so it covers every element under it.
		copyFromTextureToTexture(0, 0, screenOverlayTexture, screenTexture);

		// Without this Apply the pixels set this frame would not reach the rendered material.
		screenTexture.Apply();

	}

	public void copyFromTextureToTexture(int _x, int _y, Texture2D sourceTexture, Texture2D targetTexture)
	{
		copyFromTextureToTexture(_x, _y, sourceTexture, targetTexture, 0, 0, sourceTexture.width, sourceTexture.height);
	}

	/// <summary>
	/// Blends a source rectangle over the target as source·a + target·(1−a), e.g. a 0.25 gives one
	/// quarter source and three quarters target; alpha is blended the same way.
	/// </summary>
	public void copyFromTextureToTexture(int _x, int _y, Texture2D sourceTexture, Texture2D targetTexture, int sX, int sY, int sSizeX, int sSizeY)
	{
		float sourceAlpha;
		Color source;

		Color destination;

		Color overlayedColor;

		int x;

		int y;

		for(y = 0; y < sSizeY; ++y)
		{
			for(x = 0; x < sSizeX; ++x)
			{
			sourceAlpha = sourceTexture.GetPixel(x + sX, y + sY).a;

		 	source = (sourceTexture.GetPixel(x + sX, y + sY) * sourceAlpha);
		 	destination = (targetTexture.GetPixel(x + _x, y - (_y + sourceTexture.height)) * (1 - sourceAlpha));

		 	overlayedColor = (source) + (destination);

		 	targetTexture.SetPixel(x + _x, y - (_y + sourceTexture.height), overlayedColor);

		 	}

		}

	}

	public void fillTexture(Texture2D texture, Color color)
	{
		int x;
		int y;

		for(y = 0; y < texture.height; ++y)
		{
			for(x = 0; x < texture.width; ++x)
			{
				texture.SetPixel(x, y, color);

			}

		}
	}

	/// <summary>
	/// Wraps indices by the segment count, e.g. with 5 segments -1 becomes 4 and 7 becomes 2.
	/// </summary>
	public void setEditingSegment(int n)
	{
		if(n < 0) n = n + maxSegments;
		editingSegment = n % maxSegments;

	}
	public int getEditingSegment()
	{
		return editingSegment;

	}

	public void drawProgressLine(int _x, int _y, int width, Texture2D texture)
	{
		int x;

		Color color = (new Color(0.861f, 0.906f, 0.945f));

		// Flips y because texture rows count from the bottom; the line is one pixel tall and a
		// width of 0 draws nothing.
		_y = 128 - _y;

		for (x = _x; x < _x + width; ++x)
		{
			texture.SetPixel(x, _y, color);
		}

	}

	public void randomizeFace()
	{
		int x;

		// One random value goes to all three channels, so the shade is always a grey.
		float random = UnityEngine.Random.Range(0f,1f);

		((faceScript)faceObject.GetComponent(typeof(faceScript))).hue.r = random;
		((faceScript)faceObject.GetComponent(typeof(faceScript))).hue.g = random;
		((faceScript)faceObject.GetComponent(typeof(faceScript))).hue.b = random;

		for(x = 0; x < ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData.GetLength(0); ++x)
		{
			int range = ((faceScript)faceObject.GetComponent(typeof(faceScript))).segmentData[x].offsetRange;
			((faceScript)faceObject.GetComponent(typeof(faceScript))).setSegment(x, UnityEngine.Random.Range(1, 500));
			((faceScript)faceObject.GetComponent(typeof(faceScript))).setSegmentOffset(x, UnityEngine.Random.Range(-range, range + 1));

		}

	}

	public void drawText(int x, int y, String text)
	{
		int currChar;
		for(int i = 0; i < text.Length; ++i)
		{
			// Only lowercase letters a–z are drawn; any other character leaves a blank cell,
			// because each position is 6·i from x.
			if(text[i] > 96 && text[i] < 123) 
			{
				currChar = text[i];

				// Glyphs are 6×8 cells laid side by side in the font, e.g. 'c' starts at column
				// 12.
				copyFromTextureToTexture(x + 6 *  i, y, font, screenTexture, 6 * (currChar - 97), 0, 6, 8);

			}
		}

	}

	public int capValue(int num, int low, int high)
	{
		if(num < low) num = low;
		if(num > high) num = high;

		return num;

	}

	public float capValue(float num, float low, float high)
	{
		// Negated comparisons send NaN to low, since both comparisons with NaN are false.
		if(!(num >= low)) num = low;
		if(!(num <= high)) num = high;

		return num;

	}

	public void saveTextureToFile(Texture2D texture, object fileName)
	{
		byte[] bytes = texture.EncodeToPNG();

		// The path is the parent folder of the data folder, and FileMode.Create overwrites any
		// earlier file.
		Stream writer = File.Open(Application.dataPath + "/../" + fileName, FileMode.Create);

		BinaryWriter binaryWriter = new BinaryWriter(writer);

		binaryWriter.Write(bytes);

		writer.Close();

	}

	public IEnumerator loadFileToTexture(Texture2D texture, object fileName)
	{
		WWW www = new WWW("file://" + Application.dataPath + "/../" + fileName);

		// The request finishes before the texture is read; the loaded image is then blended over
		// the target and applied.
		yield return www;

		loadTexture = www.texture;

		loadTexture.Apply();

		copyFromTextureToTexture(0, 0, loadTexture, texture);

		texture.Apply();

	}

}
