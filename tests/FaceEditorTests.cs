/*
 * Checks the face editor scripts in two ways: ScriptTests calls the face and computer methods
 * directly on objects made by hand, and JobTests drives a whole Example scene with mouse lines as
 * the engine would. Art makes small solid textures whose known colors show which layer, variant or
 * offset ended up in a pixel. Example places the computer at screen x 0 to 127 and the player at
 * 128 to 255, both 128 pixels high, so each frame string picks its target by its coordinates.
 * Pixels are read with (0,0) at the bottom left, so a row counted from the top appears as 127 or
 * 128 minus that count.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps the mouse and the scene in static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Art
{
    /// <summary>
    /// Opaque, since Color's alpha defaults to 1; a clear pixel from Tex is all zeros instead, so
    /// the two can be told apart.
    /// </summary>
    public static readonly Color Red = new Color(1, 0, 0), Blue = new Color(0, 0, 1), Black = new Color(0, 0, 0);

    // A square texture (32x32 unless told) whose bottom rows are filled with the color, the rest clear.
    public static Texture2D Tex(Color color, int rows = 32, int size = 32)
    {
        Texture2D texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
        for (int y = 0; y < rows; ++y)
            for (int x = 0; x < size; ++x) texture.SetPixel(x, y, color);
        return texture;
    }
}

public class ScriptTests
{
    /// <summary>
    /// A face with one layer per texture, each giving that same texture as all three variants, with
    /// offsets allowed from -2 to 2, drawn onto a 32x32 texture under a white shade.
    /// </summary>
    static faceScript Face(params Texture2D[] layers)
    {
        faceScript face = new GameObject("player").AddComponent<faceScript>();
        face.mainTexture = new Texture2D(32, 32, TextureFormat.ARGB32, false);
        face.hue = new Color(1, 1, 1);
        face.segmentData = layers.Select(t => new segmentDataObject { segmentTextures = new[] { t, t, t }, offsetRange = 2 }).ToArray();
        face.segments = new int[layers.Length];
        face.segmentOffsets = new int[layers.Length];
        return face;
    }

    [Fact]
    public void RebuildFaceLayersInOrderShiftsByOffsetAndTints()
    {
        // Layer 0 is red everywhere and layer 1 is blue only in row 0, so row 0 shows the later
        // layer on top and row 1 falls through to the red one.
        faceScript face = Face(Art.Tex(Art.Red), Art.Tex(Art.Blue, 1));
        face.RebuildFace();
        Assert.Equal(Art.Blue, face.mainTexture.GetPixel(5, 0));
        Assert.Equal(Art.Red, face.mainTexture.GetPixel(5, 1));

        // Offset 1 on layer 1 moves its blue row from 0 to 31, wrapping round the texture, without
        // a call to RebuildFace, and row 0 now shows red.
        face.setSegmentOffset(1, 1);
        Assert.Equal(Art.Blue, face.mainTexture.GetPixel(5, 31));
        Assert.Equal(Art.Red, face.mainTexture.GetPixel(5, 0));

        face.segmentData[0].segmentTextures[0] = Art.Tex(new Color(0.5f, 1, 0.2f));
        face.hue = new Color(0.5f, 0.5f, 0.5f);
        face.RebuildFace();
        Color shaded = face.mainTexture.GetPixel(5, 5);
        // Compared to four decimal places, as the shade is applied in floats.
        Assert.Equal(0.375f, shaded.r, 4);
        Assert.Equal(1f, shaded.g, 4);
        Assert.Equal(0.12f, shaded.b, 4);
    }

    [Fact]
    public void SegmentChoicesWrapAndOffsetsStayInRange()
    {
        faceScript face = Face(Art.Tex(Art.Red));
        // With three variants, -1 wraps to 2 and 4 wraps to 1.
        face.setSegment(0, -1);
        Assert.Equal(2, face.getSegment(0));
        face.setSegment(0, 4);
        Assert.Equal(1, face.getSegment(0));

        // 3 and -3 lie outside the allowed -2 to 2, so the offset must end at -2.
        face.setSegmentOffset(0, -2);
        face.setSegmentOffset(0, 3);
        face.setSegmentOffset(0, -3);
        Assert.Equal(-2, face.getSegmentOffset(0));
    }

    [Fact]
    public void ComputerWrapsSegmentsClampsAndCopiesTopDown()
    {
        faceComputer computer = new GameObject("computer").AddComponent<faceComputer>();
        // The computer edits five parts, so -1 wraps to the last one, 4; capValue clamps to its
        // bounds and turns NaN into the lower one.
        computer.setEditingSegment(-1);
        Assert.Equal(4, computer.getEditingSegment());
        Assert.Equal(100, computer.capValue(150, 0, 100));
        Assert.Equal(0f, computer.capValue(-1f, 0, 1));
        Assert.Equal(0f, computer.capValue(float.NaN, 0, 1));

        Texture2D target = new Texture2D(128, 128, TextureFormat.ARGB32, false);
        Texture2D source = Art.Tex(Art.Red, 4, 4);
        // The source's top row (y 3) is blue and the rest red.
        for (int x = 0; x < 4; ++x) source.SetPixel(x, 3, Art.Blue);
        computer.copyFromTextureToTexture(10, 20, source, target);
        // Placed at (10, 20) counted from the top left of the 128-pixel target, the source's top
        // row lands on row 127 - 20 and its next row one lower; column 14 lies past its four
        // columns and stays clear.
        Assert.Equal(Art.Blue, target.GetPixel(10, 127 - 20));
        Assert.Equal(Art.Red, target.GetPixel(13, 127 - 21));
        Assert.Equal(new Color(0, 0, 0, 0), target.GetPixel(14, 127 - 20));
    }
}

public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh scene, and Example
    /// clears the collider list left by the one before.
    /// </summary>
    readonly Example example = new Example();

    faceScript Face => example.face;
    Color FacePixel(int y) => Face.mainTexture.GetPixel(5, y);

    /// <summary>
    /// Counts the pixels in one row of the screen that have exactly this light color.
    /// </summary>
    static int LineLength(Texture2D screen, int row) =>
        Enumerable.Range(0, 128).Count(x => screen.GetPixel(x, row).Equals(new Color(0.861f, 0.906f, 0.945f)));

    [Fact]
    public void ScreenShowsEachChoiceAndTheShade()
    {
        Face.setSegment(1, 2);
        example.Frame("300 300");
        // Rows 12, 22 and 62 from the top: the first must hold none of that color, the other two
        // 58 pixels of it each.
        Assert.Equal(0, LineLength(example.screenTexture, 128 - 12));
        Assert.Equal(58, LineLength(example.screenTexture, 128 - 22));
        Assert.Equal(58, LineLength(example.screenTexture, 128 - 62));
    }

    [Fact]
    public void ClickOnAPartRowPicksItsVariant()
    {
        Face.segmentData[1].segmentTextures[0] = Art.Tex(Art.Red);
        Face.segmentData[1].segmentTextures[2] = Art.Tex(Art.Blue, 1);
        Face.RebuildFace();
        // (90, 109) falls on the computer at texture coordinate (90/128, 109/128) and must pick
        // variant 2 of part 1.
        example.Frame("90 109 down");
        Assert.Equal(2, Face.segments[1]);
        Assert.Equal(Art.Blue, FacePixel(0));
        // Where the new variant is clear, the one picked before no longer shows.
        Assert.Equal(Art.Black, FacePixel(5));
    }

    [Fact]
    public void ClickOnTheShadeRowSetsTheShade()
    {
        Face.segmentData[0].segmentTextures[0] = Art.Tex(new Color(0.5f, 0.5f, 0.5f));
        example.Frame("71 69 down");
        Assert.Equal((0.5f, 0.5f, 0.5f), (Face.hue.r, Face.hue.g, Face.hue.b));
        Assert.Equal(0.375f, FacePixel(5).r, 4);
    }

    [Fact]
    public void ScrollingOverAPartRowMovesItsLayer()
    {
        Face.segmentData[0].segmentTextures[0] = Art.Tex(Art.Red);
        Face.segmentData[1].segmentTextures[0] = Art.Tex(Art.Blue, 1);
        // Each scroll -1 raises the offset by one and the third stops at the limit 2, moving the
        // blue row from 0 to 30; scroll 1 then lowers it back to 1.
        for (int i = 0; i < 3; ++i) example.Frame("90 109 scroll -1");
        Assert.Equal(2, Face.segmentOffsets[1]);
        Assert.Equal(Art.Blue, FacePixel(30));
        example.Frame("90 109 scroll 1");
        Assert.Equal(1, Face.segmentOffsets[1]);
        Assert.Equal(Art.Blue, FacePixel(31));
        Assert.Equal(Art.Red, FacePixel(30));
    }

    [Fact]
    public void DraggingThePlayerTurnsItUntilLetGo()
    {
        // The button is held from the down frame at x 200 to the up frame at 180, and that
        // 20-pixel drag must turn the player 10 degrees; the move to 160 after release must not
        // count.
        foreach (string frame in new[] { "200 50", "200 50 down", "180 50", "180 50 up", "160 50" }) example.Frame(frame);
        Assert.Equal(10f, example.player.transform.eulerAngles.y);
    }

    [Fact]
    public void SaveWritesTheFaceAndLoadBringsItBack()
    {
        File.Delete("output.png");
        Face.segmentData[0].segmentTextures[0] = Art.Tex(Art.Red);
        Face.segmentData[1].segmentTextures[0] = Art.Tex(Art.Blue, 1);
        Face.segmentData[1].segmentTextures[2] = Art.Tex(Art.Black);
        Face.RebuildFace();
        example.Frame("36 48 down");
        Texture2D saved = new WWW("file://output.png").texture;
        Assert.Equal(Art.Blue, saved.GetPixel(5, 0));
        Assert.Equal(Art.Red, saved.GetPixel(5, 1));

        // Picking the black variant changes the face, then the button at (16, 48) must load the
        // saved face back.
        example.Frame("90 109 down");
        example.Frame("90 109 up");
        Assert.Equal(Art.Black, FacePixel(1));
        example.Frame("16 48 down");
        Assert.Equal(Art.Blue, FacePixel(0));
        Assert.Equal(Art.Red, FacePixel(1));
    }

    [Fact]
    public void RandomizeSetsOneShadeAndValidChoices()
    {
        // The button at (56, 48) randomizes: the shade must be gray with equal channels and no
        // longer white, and each choice and offset must lie within its range.
        example.Frame("56 48 down");
        Assert.NotEqual(1f, Face.hue.r);
        Assert.Equal(Face.hue.r, Face.hue.g);
        Assert.Equal(Face.hue.r, Face.hue.b);
        for (int i = 0; i < 5; ++i)
        {
            Assert.InRange(Face.segments[i], 0, 2);
            Assert.InRange(Face.segmentOffsets[i], -Face.segmentData[i].offsetRange, Face.segmentData[i].offsetRange);
        }
    }

    [Fact]
    public void ClickOffTheComputerAndPlayerChangesNothing()
    {
        Face.segmentData[0].segmentTextures[0] = Art.Tex(Art.Red);
        Face.RebuildFace();
        // (300, 300) lies outside both rectangles, so the press and release must leave choices,
        // offsets, shade, rotation and face as they were.
        example.Frame("300 300 down");
        example.Frame("300 300 up");
        Assert.Equal(new int[5], Face.segments);
        Assert.Equal(new int[5], Face.segmentOffsets);
        Assert.Equal((1f, 1f, 1f), (Face.hue.r, Face.hue.g, Face.hue.b));
        Assert.Equal(0f, example.player.transform.eulerAngles.y);
        Assert.Equal(Art.Red, FacePixel(5));
    }
}
