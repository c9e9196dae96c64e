/*
 * Drives the example program end to end. Each test writes PNGs and .meta files into its own
 * temporary project, feeds Program.Main actions and dialog answers on standard input, and then
 * checks the printed screens and the files that were written. Run splits the output at each
 * repaint's separator, so a test reads the screen after each action by index. The helpers below
 * pull sprite names, rects and the sheet size out of that text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEditor;
using VellaNo.Service.TexturePacker.Example;
using Xunit;

/// <summary>
/// The window's jobs as a user drives them through the example: actions in, the screen and the
/// written files out. Each test has a project folder of its own.
/// </summary>
public class WindowTests : IDisposable
{
    /// <summary>
    /// The screen with no sheet open: the toolbar prints one label per line, with Any Size as the
    /// popup's current entry.
    /// </summary>
    const string Toolbar = "Open Directory\nOpen File\nAny Size\nSave as\nReset\n";
    /// <summary>
    /// Two input lines: the click, then the path that the file dialog reads, so together they make
    /// one action and one screen.
    /// </summary>
    const string Sheet = "click Open File\nAssets/sheet.png";
    readonly string project = Directory.CreateTempSubdirectory("texturepacker").FullName;

    public WindowTests()
    {
        Directory.CreateDirectory(At("Assets/img/sub"));
        Directory.CreateDirectory(At("other"));
        Png("Assets/img/red.png", 64, 32, (x, y) => 40);
        Png("Assets/img/green.png", 32, 32, (x, y) => 80);
        Png("Assets/img/blue.png", 16, 48, (x, y) => 120);
        Png("Assets/img/sub/deep.png", 8, 8, (x, y) => 160);
        // The directory test expects only red, green and blue, so neither this undecodable file
        // nor sub/deep.png may be packed.
        File.WriteAllText(At("Assets/img/bad.png"), "not an image");
        // A sheet whose sprites lie where the packer would not put them: a at the top left, b at the
        // bottom right; the .meta stores their rects with a bottom-left origin.
        Png("Assets/sheet.png", 64, 64, (x, y) => (byte)(x < 16 && y < 16 ? 100 : x >= 32 && y >= 48 ? 200 : 0));
        // The PNG counts rows from the top. Sprite a fills rows 0 to 15, so its stored y is 64 -
        // 16 = 48; b fills rows 48 to 63, so its stored y is 0.
        File.WriteAllText(At("Assets/sheet.png.meta"), "{\"m_TextureType\": 8, \"m_SpriteSheet\": {\"m_Sprites\": [" +
            "{\"m_Name\": \"a\", \"m_Rect\": {\"x\": 0, \"y\": 48, \"width\": 16, \"height\": 16}}," +
            "{\"m_Name\": \"b\", \"m_Rect\": {\"x\": 32, \"y\": 0, \"width\": 32, \"height\": 16}}]}}");
    }

    public void Dispose()
    {
        Directory.Delete(project, true);
    }

    string At(string path)
    {
        return Path.Combine(project, path);
    }

    // A gray image: shade(x, y) with the top-left origin, transparent where it is 0.
    void Png(string path, int width, int height, Func<int, int, byte> shade)
    {
        byte[] rgba = new byte[width * height * 4];
        for (int i = 0; i < width * height; i++)
        {
            byte s = shade(i % width, i / width);
            rgba[i * 4] = rgba[i * 4 + 1] = rgba[i * 4 + 2] = s;
            rgba[i * 4 + 3] = (byte)(s == 0 ? 0 : 255);
        }
        using (FileStream file = File.Create(At(path)))
        {
            new ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
        }
    }

    ImageResult Read(string path)
    {
        return ImageResult.FromMemory(File.ReadAllBytes(At(path)), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
    }

    /// <summary>Runs the example on the actions and returns the screens it printed.</summary>
    string[] Run(params string[] actions)
    {
        // EditorWindow.focusedWindow is static and outlives a run; clearing it makes GetWindow
        // create a new window.
        EditorWindow.focusedWindow = null;
        TextWriter console = Console.Out;
        StringWriter screen = new StringWriter();
        Console.SetOut(screen);
        // Dialogs read from the same input, so a path line after a click is their answer and not
        // an action. When the lines run out, ReadLine gives null and Main returns.
        Console.SetIn(new StringReader(string.Join("\n", actions)));
        Program.Main(new[] { "-projectPath", project });
        Console.SetOut(console);
        // Send prints any exception thrown from OnGUI to the screen, so this fails the test on
        // one.
        Assert.DoesNotContain("Exception", screen.ToString());
        // Each repaint starts with ----, so the empty text before the first is dropped. screens[0]
        // is the opening screen and screens[k] is the screen after the k-th action, where a click
        // and its dialog answer count as one action.
        return screen.ToString().Split("----\n").Skip(1).ToArray();
    }

    static (string name, int x, int y, int w, int h)[] Sprites(string screen)
    {
        // Matches a sprite's name, indented eight spaces, with its rect on the next line; only
        // non-negative numbers match.
        return Regex.Matches(screen, @" {8}(\S+)\n\(x:(\d+),y:(\d+),w:(\d+),h:(\d+)\)")
            .Select(m => (m.Groups[1].Value, int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value), int.Parse(m.Groups[5].Value))).ToArray();
    }

    static int[] Size(string screen)
    {
        return Regex.Matches(screen, @"(Width|Height): +(\d+)").Select(m => int.Parse(m.Groups[2].Value)).ToArray();
    }

    [Fact]
    public void OpensFromTheMenuWithOnlyTheToolbar()
    {
        Assert.Equal(Toolbar, Assert.Single(Run()));
    }

    [Fact]
    public void OpenDirectoryPacksEveryPngDirectlyInTheFolder()
    {
        string[] screens = Run("click Open Directory", "", "click Open Directory", "Assets/img");

        Assert.DoesNotContain("Texture Information", screens[1]);
        var sprites = Sprites(screens[2]);
        Assert.Equal(new[] { "img/blue.png", "img/green.png", "img/red.png" }, sprites.Select(s => s.name).OrderBy(n => n));
        Assert.Contains("Number of SubTextures: 3", screens[2]);
        int[] size = Size(screens[2]);
        Assert.Contains($"DrawTextureTransparent (x:-0, y:-0, width:{size[0]}, height:{size[1]})", screens[2]);
        foreach (var a in sprites)
        {
            Assert.DoesNotContain(sprites, b => b != a && a.x < b.x + b.w && b.x < a.x + a.w && a.y < b.y + b.h && b.y < a.y + a.h);
        }
    }

    [Fact]
    public void OpenFileAddsAPngAndReplacesOneOfTheSameName()
    {
        Png("other/small.png", 10, 10, (x, y) => 1);
        // Marked read-only, as version control may leave it: opening only reads it.
        File.SetAttributes(At("other/small.png"), FileAttributes.ReadOnly);
        string[] screens = Run("click Open Directory", "Assets/img", "click Open File", "other/small.png", "click Open File", "Assets/img/red.png");

        Assert.Contains("other/small.png", Sprites(screens[2]).Select(s => s.name));
        // Three images from the folder plus small.png make four, and opening red.png again keeps
        // four because it takes the place of the sprite with its name.
        Assert.Equal(4, Sprites(screens[3]).Length);
    }

    [Fact]
    public void SizeConstraintRepacksOnlyWhenItChanges()
    {
        string[] screens = Run(Sheet, "click Any Size", "click POT (Power of 2)", "click Any Size");

        Assert.Equal(Sprites(screens[1]), Sprites(screens[2]));
        // n & (n - 1) is 0 for powers of two: 64 & 63 = 0, but 96 & 95 = 64.
        Assert.All(Size(screens[3]), n => Assert.True((n & (n - 1)) == 0));
        Assert.NotEqual(Sprites(screens[2]), Sprites(screens[3]));
        var sprites = Sprites(screens[4]);
        Assert.Equal(new[] { sprites.Max(s => s.x + s.w), sprites.Max(s => s.y + s.h) }, Size(screens[4]));
    }

    [Fact]
    public void SaveAsWritesTheSheetAndItsSpriteSettings()
    {
        // An existing .meta at the target. The border set for img/red.png must carry over, and
        // gone.png, which is not in the sheet, must leave both the sprite list and the file-ID
        // table.
        File.WriteAllText(At("Assets/out.png.meta"), "{\"m_FileIDToRecycleName\": [{\"first\": 21300000, \"second\": \"img/red.png\"}, {\"first\": 5, \"second\": \"gone.png\"}]," +
            "\"m_SpriteSheet\": {\"m_Sprites\": [{\"m_Name\": \"img/red.png\", \"m_Border\": {\"x\": 1, \"y\": 2, \"z\": 3, \"w\": 4}}, {\"m_Name\": \"gone.png\"}]}}");
        // Screens: [1] Save as with nothing open, [2] the folder opened, [3] a cancelled save, [4]
        // the save to out.png.
        string[] screens = Run("click Save as", "Assets/none.png", "click Open Directory", "Assets/img", "click Save as", "", "click Save as", "Assets/out.png");

        Assert.False(File.Exists(At("Assets/none.png")));
        ImageResult png = Read("Assets/out.png");
        JsonElement meta = JsonDocument.Parse(File.ReadAllText(At("Assets/out.png.meta"))).RootElement;
        Assert.Equal(8, meta.GetProperty("m_TextureType").GetInt32());
        Assert.Equal(2, meta.GetProperty("m_SpriteMode").GetInt32());
        Assert.Equal(0, meta.GetProperty("m_EnableMipMap").GetInt32());
        var stored = meta.GetProperty("m_SpriteSheet").GetProperty("m_Sprites").EnumerateArray().ToDictionary(s => s.GetProperty("m_Name").GetString());
        var sprites = Sprites(screens[4]);
        Assert.Equal(sprites.Select(s => s.name).OrderBy(n => n), stored.Keys.OrderBy(n => n));
        foreach (var s in sprites)
        {
            byte shade = s.name == "img/red.png" ? (byte)40 : s.name == "img/green.png" ? (byte)80 : (byte)120;
            // Reads the red channel at the sprite's centre. stb gives rows top first, as the
            // screen counts y, so the shade tells which image landed there.
            Assert.Equal(shade, png.Data[((s.y + s.h / 2) * png.Width + s.x + s.w / 2) * 4]);
            JsonElement rect = stored[s.name].GetProperty("m_Rect");
            // Converts the screen's top-left y: a sprite 16 high at y 0 in a 64-high sheet is
            // stored at y 48.
            Assert.Equal(png.Height - s.y - s.h, rect.GetProperty("y").GetSingle());
            Assert.Equal(0.5f, stored[s.name].GetProperty("m_Pivot").GetProperty("x").GetSingle());
        }
        Assert.Equal(4, stored["img/red.png"].GetProperty("m_Border").GetProperty("w").GetSingle());
        Assert.Equal(0, stored["img/blue.png"].GetProperty("m_Border").GetProperty("w").GetSingle());
        var fileID = Assert.Single(meta.GetProperty("m_FileIDToRecycleName").EnumerateArray());
        Assert.Equal(21300000, fileID.GetProperty("first").GetInt64());
    }

    [Fact]
    public void OpenFileOnASheetShowsItsSpritesWhereTheyWereStored()
    {
        Png("Assets/plain.png", 20, 10, (x, y) => 1);
        File.WriteAllText(At("Assets/plain.png.meta"), "{\"m_TextureType\": 8}");
        Png("Assets/texture.png", 20, 10, (x, y) => 1);
        File.WriteAllText(At("Assets/texture.png.meta"), "{\"m_TextureType\": 0}");
        // The error dialog prints while the open action runs, before the next repaint's separator,
        // so its line ends screens[2]. screens[3] then shows the sheet unchanged.
        string[] screens = Run(Sheet, "click Save as", "Assets/again.png", "click Open File", "Assets/texture.png", "click Open File", "Assets/plain.png");

        // Stored bottom-left rects come back top-left: a's y is 64 - 48 - 16 = 0 and b's y is 64 -
        // 0 - 16 = 48.
        Assert.Equal(new[] { ("a", 0, 0, 16, 16), ("b", 32, 48, 32, 16) }, Sprites(screens[1]));
        Assert.Equal(Read("Assets/sheet.png").Data, Read("Assets/again.png").Data);
        Assert.Contains("Open Error: Assets/texture.png", screens[2]);
        Assert.Equal(Sprites(screens[1]), Sprites(screens[3]));
        // A sprite-type .meta with no sprites opens as one sprite covering the whole image, named
        // after the file.
        Assert.Equal(("plain.png", 0, 0, 20, 10), Assert.Single(Sprites(screens[4])));
    }

    [Fact]
    public void ClickSelectsTheSpriteUnderTheMouse()
    {
        string[] screens = Run(Sheet, "mousedown 262 68", "mousedown 500 500");

        Assert.Contains("DrawRect (x:32, y:48, width:32, height:16)", screens[2]);
        Assert.Contains("DrawRect (x:0, y:0, width:0, height:0)", screens[3]);
    }

    [Fact]
    public void DeleteRemovesTheSelectedSpriteAndRepacks()
    {
        string[] screens = Run(Sheet, "mousedown 225 25", "keyup Delete");

        Assert.Equal(("b", 0, 0, 32, 16), Assert.Single(Sprites(screens[3])));
    }

    [Fact]
    public void ResetClearsTheSheet()
    {
        Assert.Equal(Toolbar, Run(Sheet, "click Reset")[2]);
    }

    [Fact]
    public void DragPansASheetLargerThanTheViewWithinTheScrollRange()
    {
        Png("other/big.png", 700, 500, (x, y) => 1);
        // Screens: [3] a right drag, [4] a left drag with Alt, [5] a left drag without Alt, [6] a
        // middle drag far past the edge, [8] a drag on the 64-pixel sheet.
        string[] screens = Run("click Open File", "other/big.png", "mousedown 230 30", "mousedrag -100 -40 1", "mousedrag -30 0 alt", "mousedrag -30 0",
            "mousedrag -5000 -5000 2", Sheet, "mousedrag -10 -10 1");

        Assert.Contains("DrawTextureTransparent (x:-100, y:-0, width:700, height:500)", screens[3]);
        Assert.Contains("DrawRect (x:-100, y:0, width:700, height:500)", screens[3]);
        Assert.Contains("(x:-130, y:-0,", screens[4]);
        Assert.Contains("(x:-130, y:-0,", screens[5]);
        // The drag is held at the end of the scroll range, -236, rather than -5130.
        Assert.Contains("(x:-236, y:-0,", screens[6]);
        Assert.Contains("DrawTextureTransparent (x:-0, y:-0, width:64, height:64)", screens[8]);
    }
}
