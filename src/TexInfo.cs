/*
 * Packs a list of rectangular textures into one atlas with a binary-tree guillotine packer.
 * TexNode holds a free rectangle and splits it in two each time an image is placed. TexturePacker
 * sorts the input five ways and, for each ordering, binary-searches the smallest bounds that hold
 * everything. It keeps the best ordering and replays it to write placed copies into succ and the
 * rest into unsucc. The power-of-two mode repeats this search over doubling power-of-two sizes
 * until nothing is left out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Math = System.Math;

namespace VellaNo.Service.TexturePacker {
    /// <summary>
    /// Holds one image's texture, path and rectangle; the rectangle's size is what the packer
    /// measures, and its position is filled in only on placed copies.
    /// </summary>
    class TexInfo {
        public Texture2D tex;
        public Rect imgRect;
        public string imgPath = string.Empty;
        public static Rect Empty = new Rect(0, 0, 0, 0);

        public TexInfo() {
            imgRect = Empty;
        }

        public TexInfo(TexInfo src) {
            tex = src.tex;
            imgPath = src.imgPath;
            SetRect(src.imgRect);
        }

        public void SetRect(Rect rc) {
            imgRect = new Rect(rc);
        }

        public TexInfo(float width, float height) {
            imgRect = new Rect(0, 0, width, height);
        }

        public void SetRect(float l, float t, float r, float b) {
            // Converts edge coordinates to Unity's x, y, width, height form, so r and b must not
            // be less than l and t.
            imgRect = new Rect(l, t, r - l, b - t);
        }

        public void ResetRect() {
            imgRect = Empty;
        }

        public float Area() {
            return Width * Height;
        }

        public float Perimeter() {
            return 2 * Width + 2 * Height;
        }

        public float MaxSide() {
            return Width > Height ? Width : Height;
        }

        public float Width {
            get { return imgRect.width; }
        }

        public float Height {
            get { return imgRect.height; }
        }

        /// <summary>
        /// Returns 3 when the size matches rc exactly, 1 when it fits with room to spare, and 0
        /// when either side is too big.
        /// </summary>
        public int Fits(Rect rc) {
            if (Width == rc.width && Height == rc.height) {
                return 3;
            }

            if (Width <= rc.width && Height <= rc.height) {
                return 1;
            }

            return 0;
        }
    }

    /// <summary>
    /// A node is split once fill is set on its left child, and a leaf that exactly matches an image
    /// is marked occupied.
    /// </summary>
    class TexNode {
        public TexInfo texInfo = new TexInfo();
        public TexNode left;
        public TexNode right;
        public bool occupied;
        public bool fill;

        /// <summary>
        /// Children are kept as objects but wiped recursively, so a reset tree is reused without
        /// reallocating nodes.
        /// </summary>
        public void Reset(Rect rc) {
            occupied = false;
            texInfo.imgRect = new Rect(rc);

            this._ClearChildren();
        }

        void _ClearChildren() {
            _ClearNode(left);
            _ClearNode(right);
        }

        void _ClearNode(TexNode node) {
            if (node == null) {
                return;
            }
            node.fill = false;
            node.occupied = false;
            node.texInfo.ResetRect();
            node._ClearChildren();
        }

        void _Set(float l, float t, float r, float b) {
            texInfo.SetRect(l, t, r, b);
            occupied = false;
            fill = true;
        }

        /// <summary>
        /// Returns the leaf whose rectangle now holds imgRc, or null when no free space in this
        /// subtree is large enough.
        /// </summary>
        public TexNode Insert(TexInfo imgRc) {
            // An already split node forwards the image to its left subtree first and then to its
            // right one.
            if (left != null && left.fill) {
                TexNode node = left.Insert(imgRc);
                if (node != null) {
                    return node;
                }
                return right.Insert(imgRc);
            }

            // occupied marks a leaf holding an exact-size image, so nothing else may go into it.
            if (occupied) {
                return null;
            }

            switch (imgRc.Fits(texInfo.imgRect)) {
                case 0:
                    return null;

                case 3:
                    occupied = true;
                    return this;
            }

            if (left == null) {
                left = new TexNode();
            }

            if (right == null) {
                right = new TexNode();
            }
            // The cut runs along the side with more leftover, so the larger scrap stays in one
            // piece. For a 100x100 node and a 30x50 image, leftover 70 > 50 gives a 30x100 left
            // column and a 70x100 right part. Recursing into the 30x100 column then cuts it into
            // two 30x50 halves, and the first half is an exact fit.
            Rect rc = texInfo.imgRect;
            if ((rc.width - imgRc.Width) > (rc.height - imgRc.Height)) {
                left._Set(rc.xMin, rc.yMin, rc.xMin + imgRc.Width, rc.yMax);
                right._Set(rc.xMin + imgRc.Width, rc.yMin, rc.xMax, rc.yMax);
            }
            else {
                left._Set(rc.xMin, rc.yMin, rc.xMax, rc.yMin + imgRc.Height);
                right._Set(rc.xMin, rc.yMin + imgRc.Height, rc.xMax, rc.yMax);
            }

            return left.Insert(imgRc);
        }
    }

    /// <summary>
    /// Each comparer sorts in descending order; casting the float difference to int makes
    /// differences smaller than 1 compare as equal.
    /// </summary>
    class AreaCompare : IComparer<TexInfo> {
        public int Compare(TexInfo rc1, TexInfo rc2) {
            return (int)(rc2.Area() - rc1.Area());
        }
    }

    class PerimeterCompare : IComparer<TexInfo> {
        public int Compare(TexInfo rc1, TexInfo rc2) {
            return (int)(rc2.Perimeter() - rc1.Perimeter());
        }
    }

    class MaxSideCompare : IComparer<TexInfo> {
        public int Compare(TexInfo rc1, TexInfo rc2) {
            return (int)(rc2.MaxSide() - rc1.MaxSide());
        }
    }

    class WidthCompare : IComparer<TexInfo> {
        public int Compare(TexInfo rc1, TexInfo rc2) {
            return (int)(rc2.Width - rc1.Width);
        }
    }

    class HeightCompare : IComparer<TexInfo> {
        public int Compare(TexInfo rc1, TexInfo rc2) {
            return (int)(rc2.Height - rc1.Height);
        }
    }

    class TexturePacker {
        float m_MaxTexWidth;
        float m_MaxTexHeight;
        float m_Area;
        List<TexInfo> m_SrcRcList;
        List<List<TexInfo>> m_SortedRcList;

        /// <summary>
        /// Clears the lowest set bit and checks that nothing remains, so 0 also counts as a power
        /// of two.
        /// </summary>
        public static bool IsPowerOf2(int n) {
            return ((n & (n - 1)) == 0);
        }

        /// <summary>
        /// 获得n向上取整到的2的乘方数。
        /// </summary>
        public static int UpRoundToPowerOf2(int n) {
            if (IsPowerOf2(n)) {
                return n;
            }

            // bit ends at the number of significant bits in n. For n = 100 (7 bits), 100 >> 7 is
            // 0, so the result is 2^7 = 128.
            int bit = 0;
            while ((n >> ++bit) != 0);
            return (int)Math.Pow(2, bit);
        }

        /// <summary>
        /// The input list must not be empty, since the first elements of the width and height
        /// orderings are read below.
        /// </summary>
        public TexturePacker(List<TexInfo> srcRcs) {
            this.m_SrcRcList = srcRcs;
            m_SortedRcList = new List<List<TexInfo>>();

            //准备好统计数据
            IComparer<TexInfo>[] compares = new IComparer<TexInfo>[]{
                                                    new AreaCompare(),
                                                    new PerimeterCompare(),
                                                    new MaxSideCompare(),
                                                    new WidthCompare(),
                                                    new HeightCompare()
                                                };

            for (int i = 0; i < compares.Length; i++) {
                List<TexInfo> tmp = new List<TexInfo>(srcRcs);
                tmp.Sort(compares[i]);
                m_SortedRcList.Add(tmp);
            }
            // Lists 3 and 4 are the width and height orderings, so their first entries give the
            // widest width and the tallest height.
            m_MaxTexWidth = m_SortedRcList[3][0].Width;
            m_MaxTexHeight = m_SortedRcList[4][0].Height;
            foreach (TexInfo tex in srcRcs) {
                m_Area += tex.Area();
            }
        }

        /// <summary>
        /// 将放入合并纹理的纹理及其在合并后纹理中的矩形位置写入succ，未放入的纹理写入unsucc
        /// </summary>
        public Vector2 CombineTexture(bool POT, List<TexInfo> succ, List<TexInfo> unsucc) {
            if (!POT) {
                return _Process(4096, 4096, succ, unsucc);
            }

            return _ProcessWithPOT(succ, unsucc);
        }

        /// <summary>
        /// Returns the extent actually covered by placed images, which can be smaller than the
        /// searched bounds.
        /// </summary>
        public Vector2 _Process(float max_width, float max_height, List<TexInfo> succ, List<TexInfo> unsucc) {
            succ.Clear();
            unsucc.Clear();

            Rect bounds = new Rect(0, 0, max_width, max_height);
            int best_fit = -1;
            int later_fit_index = 0;
            int failed = 0;
            float jump_level = 0;
            float later_fit_area = 0;
            float placed_area = 0;
            bool success = false;
            TexNode node = new TexNode();
            List<TexInfo> list = null;
            // Each ordering gets its own search, and bounds shrinks whenever an ordering fits in
            // less area, so later orderings search under a tighter limit.
            for (int begin = 0; begin < m_SortedRcList.Count; begin++) {
                list = m_SortedRcList[begin];
                // Starting from bounds, the size grows by jump_level after a failed pass and
                // shrinks by it after a full fit, and the step halves each round. Width and height
                // move by the same amount.
                jump_level = bounds.width / 2;
                node.Reset(bounds);
                while (true) {
                    // Once the search outgrows the limit, an ordering counts as failed if an
                    // earlier one already fit. Otherwise it records how much area it can place
                    // within the limit.
                    if (node.texInfo.Width > bounds.width) {
                        if (best_fit > -1) {
                            break;
                        }
                        placed_area = 0;
                        node.Reset(bounds);
                        for (int i = 0; i < list.Count; i++) {
                            if (node.Insert(list[i]) != null) {
                                placed_area += list[i].Area();
                            }
                        }
                        success = true;
                        break;
                    }

                    failed = -1;
                    for (int i = 0; i < list.Count; i++) {
                        if (node.Insert(list[i]) == null) {
                            failed = 1;
                            break;
                        }
                    }

                    // Stops once everything fits and the step has dropped to 128 or less, so the
                    // result is accurate only to that granularity.
                    if (failed == -1 && jump_level <= 128) {
                        break;
                    }

                    node.Reset(new Rect(0, 0, (node.texInfo.Width + failed * jump_level), (node.texInfo.Height + failed * jump_level)));
                    jump_level /= 2;
                    if (jump_level == 0) {
                        jump_level = 1;
                    }
                }

                // A full fit in no more area than the current limit becomes the new limit and the
                // preferred ordering.
                if (!success && bounds.width * bounds.height >= (node.texInfo.Area())) {
                    bounds = new Rect(node.texInfo.imgRect);
                    best_fit = begin;
                }
                else if (success && placed_area > later_fit_area) {
                    later_fit_area = placed_area;
                    later_fit_index = begin;
                }
                success = false;
            }

            //最合适的大小多没有，选择浪费最少的那个
            list = m_SortedRcList[best_fit == -1 ? later_fit_index : best_fit];
            float max_x = 0;
            float max_y = 0;
            TexNode res = null;
            node.Reset(bounds);
            for (int i = 0; i < list.Count; i++) {
                TexInfo src_rc = list[i];
                res = node.Insert(src_rc);

                if (res != null) {
                    // Placed entries are fresh copies carrying the atlas position, so the caller's
                    // source list is not modified.
                    TexInfo rc = new TexInfo();
                    rc.SetRect(res.texInfo.imgRect);
                    rc.imgPath = src_rc.imgPath;
                    rc.tex = src_rc.tex;
                    succ.Add(rc);
                    max_x = max_x > res.texInfo.imgRect.xMax ? max_x : res.texInfo.imgRect.xMax;
                    max_y = max_y > res.texInfo.imgRect.yMax ? max_y : res.texInfo.imgRect.yMax;
                }
                else {
                    unsucc.Add(new TexInfo(src_rc));
                }
            }

            return new Vector2(max_x, max_y);
        }

        public Vector2 _ProcessWithPOT(List<TexInfo> succ, List<TexInfo> unsucc) {
            // The start side is half the square root of the total area, rounded up to a power of
            // two. For a total area of 10000, the root 100 rounds up to 128, giving 64.
            int init_width = UpRoundToPowerOf2((int)Math.Pow(m_Area, 0.5)) / 2;
            int init_height = init_width;
            int[] int_mul = new int[]{
                1, 2, 4, 8, 16, 32, 64, 128, 256
            };

            int width = init_width;
            int height = init_height;
            // Tries sizes from small to large, in both orientations, using power-of-two multiples
            // of the start side with the longer side grown first, and returns the first size where
            // nothing is left out.
            for (int row = 0; row < int_mul.Length; row++) {
                for (int col = 0; col <= row; col++) {
                    width = int_mul[row] * init_width;
                    height = int_mul[col] * init_height;
                    _Process(width, height, succ, unsucc);
                    if (unsucc.Count == 0) {
                        return new Vector2(width, height);
                    }

                    width = int_mul[col] * init_width;
                    height = int_mul[row] * init_height;
                    _Process(width, height, succ, unsucc);
                    if (unsucc.Count == 0) {
                        return new Vector2(width, height);
                    }
                }
            }

            // If no size fits, succ and unsucc hold the result of the last attempt, at 256 times
            // the start side on both axes.
            return new Vector2(width, height);
        }
    }
}
