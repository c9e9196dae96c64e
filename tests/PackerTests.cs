/*
 * Checks the packer without the window. The images, given as width and height pairs, must all be
 * placed inside the returned size with no two overlapping, and in power-of-two sizes when asked.
 * An image 5000 wide must be left out while the rest are still placed, and the round-up helper
 * must give the next power of two. Parallel runs are off for the whole assembly because the window
 * tests swap the console and the current directory, which the process shares.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VellaNo.Service.TexturePacker;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PackerTests
{
    static List<TexInfo> Images(params int[] sizes)
    {
        var images = new List<TexInfo>();
        for (int i = 0; i < sizes.Length; i += 2)
        {
            // Names use the pair's first index, so the images are img0, img2, img4 and so on.
            images.Add(new TexInfo(sizes[i], sizes[i + 1]) { imgPath = "img" + i });
        }
        return images;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PlacesEveryImageWithoutOverlapWithinTheSize(bool pot)
    {
        var succ = new List<TexInfo>();
        var unsucc = new List<TexInfo>();
        Vector2 size = new TexturePacker(Images(64, 32, 32, 32, 16, 48, 100, 20, 8, 8, 50, 70, 33, 17)).CombineTexture(pot, succ, unsucc);

        Assert.Equal(7, succ.Count);
        Assert.Empty(unsucc);
        foreach (TexInfo a in succ)
        {
            Assert.True(a.imgRect.xMin >= 0 && a.imgRect.yMin >= 0 && a.imgRect.xMax <= size.x && a.imgRect.yMax <= size.y);
            // Two rects overlap when each starts before the other ends on both axes, so rects that
            // only share an edge pass.
            Assert.DoesNotContain(succ, b => b != a && a.imgRect.xMin < b.imgRect.xMax && b.imgRect.xMin < a.imgRect.xMax && a.imgRect.yMin < b.imgRect.yMax && b.imgRect.yMin < a.imgRect.yMax);
        }
        if (pot)
        {
            Assert.True(TexturePacker.IsPowerOf2((int)size.x) && TexturePacker.IsPowerOf2((int)size.y));
        }
    }

    [Fact]
    public void ImageWiderThan4096IsLeftUnplacedInAnySize()
    {
        var succ = new List<TexInfo>();
        var unsucc = new List<TexInfo>();
        new TexturePacker(Images(64, 32, 5000, 10, 16, 48)).CombineTexture(false, succ, unsucc);

        Assert.Equal(new[] { "img0", "img4" }, succ.Select(t => t.imgPath).OrderBy(n => n));
        Assert.Equal("img2", Assert.Single(unsucc).imgPath);
    }

    [Fact]
    public void UpRoundToPowerOf2()
    {
        Assert.Equal(64, TexturePacker.UpRoundToPowerOf2(64));
        Assert.Equal(8, TexturePacker.UpRoundToPowerOf2(5));
        Assert.Equal(1024, TexturePacker.UpRoundToPowerOf2(547));
    }
}
