/*
 * Converts a WPF GlyphRun into PDF glyph runs plus a map from each glyph index to the source text
 * it stands for. PerformMapping walks the glyphs in visual order, reversed when the bidi level is
 * odd. It starts a new PDF run whenever the vertical offset changes and scales WPF advances and
 * offsets to 1000 units per em. CreateMapping uses the run's cluster map to pair groups of
 * characters with groups of glyphs, so each glyph receives its text. GetReorderedString reverses
 * right-to-left text to match the reversed glyph walk.
 */
namespace DevExpress.Xpf.Printing.Native
{
    using DevExpress.Pdf.Native;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Media;

    internal class PdfWpfPlacementInfo : IPdfGlyphPlacementInfo
    {
        public bool IsRTL { get { return isRTL; } }

        readonly GlyphRun run;
        readonly bool isRTL;

        public PdfWpfPlacementInfo(GlyphRun run)
        {
            this.run = run;
            // Odd bidi levels such as 1 or 3 mean right-to-left, while even levels such as 0 or 2
            // mean left-to-right.
            isRTL = run.BidiLevel % 2 != 0;
        }

        #region IPdfGlyphPlacementInfo
        PdfGlyphRunsMappingResult? IPdfGlyphPlacementInfo.PerformMapping(string str, PdfFontFile fontFile, PdfFullTrustGlyphMapper mapper)
        {
            string[] mapping = CreateMapping(str);
            List<PdfGlyph> glyphs = null;
            List<PdfGlyphRunInfo> runs = new List<PdfGlyphRunInfo>();
            IDictionary<int, string> dict = new Dictionary<int, string>();
            float previousHeightOffset = 0;
            float previousWidthOffset = 0;
            // Scales em-relative sizes to 1000 units per em; with a rendering size of 20, k is 50,
            // so an advance width of 10 becomes 500.
            double k = 1000 / run.FontRenderingEmSize;
            int index, addition;
            // For right-to-left runs, index walks from the last glyph to the first, while i only
            // counts iterations.
            if (IsRTL)
            {
                index = run.GlyphIndices.Count - 1;
                addition = -1;
            }
            else
            {
                index = 0;
                addition = 1;
            }
            for (int i = 0; i < run.GlyphIndices.Count; i++)
            {
                ushort glyphIndex = run.GlyphIndices[index];
                PointF offset = run.GlyphOffsets != null ? run.GlyphOffsets[index].ToPointF() : PointF.Empty;
                // A later glyph with the same glyph index overwrites the earlier text, and a glyph
                // with no mapped text gets a one-character string holding the null character.
                dict[glyphIndex] = mapping[index] ?? new string('\0', 1);
                // A new PDF run begins at the first glyph and again whenever the vertical offset
                // differs from the current run's; Y offsets 0, 0 and 2 give two runs.
                if ((glyphs == null) || (previousHeightOffset != offset.Y))
                {
                    if (glyphs != null)
                        runs.Add(new PdfGlyphRunInfo(mapper.CreateGlyphRun(glyphs), previousHeightOffset));
                    previousHeightOffset = offset.Y;
                    glyphs = new List<PdfGlyph>();
                }
                float currentOffset = -offset.X;
                // The third argument is the change in X offset from the previous glyph, scaled by
                // k; X offsets 0 then 2 with k at 50 give 0 then 100. The previous offset carries
                // across run boundaries and is not reset.
                glyphs.Add(new PdfGlyph(glyphIndex, run.AdvanceWidths[index] * k, -(currentOffset - previousWidthOffset) * k));
                previousWidthOffset = currentOffset;
                index += addition;
            }
            // Flushes the last run, which is skipped only when the GlyphRun has no glyphs.
            if ((glyphs != null) && (glyphs.Count > 0))
                runs.Add(new PdfGlyphRunInfo(mapper.CreateGlyphRun(glyphs), previousHeightOffset));
            return new PdfGlyphRunsMappingResult(runs, dict);
        }

        string[] CreateMapping(string str)
        {
            // Without a cluster map, each character maps to the glyph at the same position.
            if (run.ClusterMap == null)
                return str.ToCharArray().Select(c => new string(c, 1)).ToArray();
            List<PdfClusterInfo> clusterInfoList = new List<PdfClusterInfo>();
            int previousClusterIndex = 0;
            IList<ushort> clusterMap = run.ClusterMap;
            ushort previousCluster = clusterMap[0];
            // Consecutive characters that share a cluster-map value form one inclusive character
            // range; the map 0, 0, 1, 2 gives the ranges [0,1], [2,2] and [3,3].
            for (int i = 1; i < clusterMap.Count; i++)
            {
                if (previousCluster != clusterMap[i])
                {
                    clusterInfoList.Add(new PdfClusterInfo(previousClusterIndex, i - 1));
                    previousClusterIndex = i;
                    previousCluster = clusterMap[i];
                }
            }
            clusterInfoList.Add(new PdfClusterInfo(previousClusterIndex, clusterMap.Count - 1));

            List<PdfClusterInfo> glyphInfoList = new List<PdfClusterInfo>();

            previousClusterIndex = 0;
            // Marks each glyph where some cluster begins, then cuts the glyphs at those marks; the
            // map 0, 0, 1, 2 over three glyphs gives the glyph ranges [0,0], [1,1] and [2,2].
            bool[] changedClusters = new bool[run.GlyphIndices.Count];
            for (int i = 0; i < clusterMap.Count; i++)
                changedClusters[clusterMap[i]] = true;
            for (int i = 1; i < run.GlyphIndices.Count; i++)
            {
                if (changedClusters[i])
                {
                    glyphInfoList.Add(new PdfClusterInfo(previousClusterIndex, i - 1));
                    previousClusterIndex = i;
                }
            }
            glyphInfoList.Add(new PdfClusterInfo(previousClusterIndex, run.GlyphIndices.Count - 1));
            char[] chars = str.ToCharArray();
            string[] mapping = new string[run.GlyphIndices.Count];
            // The i-th character range is paired with the i-th glyph range, so glyphInfoList must
            // have at least as many entries as clusterInfoList.
            for (int i = 0; i < clusterInfoList.Count; i++)
            {
                PdfClusterInfo clusterInfo = clusterInfoList[i];
                PdfClusterInfo glyphInfo = glyphInfoList[i];
                // Equal lengths give one character per glyph. A single glyph takes the whole
                // cluster text, such as two characters drawn as one ligature glyph. Otherwise
                // every glyph in the group repeats the cluster's first character.
                if (clusterInfo.Length == glyphInfo.Length)
                {
                    for (int j = 0; j < glyphInfo.Length; j++)
                        mapping[glyphInfo.StartIndex + j] = new string(chars[clusterInfo.StartIndex + j], 1);
                }
                else if (glyphInfo.Length == 1)
                {
                    char[] cluster = new char[clusterInfo.Length];
                    for (int j = 0; j < clusterInfo.Length; j++)
                        cluster[j] = chars[clusterInfo.StartIndex + j];
                    mapping[glyphInfo.StartIndex] = new string(cluster);
                }
                else
                {
                    string charValue = new string(chars[clusterInfo.StartIndex], 1);
                    for (int j = 0; j < glyphInfo.Length; j++)
                        mapping[glyphInfo.StartIndex + j] = charValue;
                }
            }
            return mapping;
        }

        /// <summary>
        /// Inclusive index range whose Length counts both ends, so (2, 4) has length 3.
        /// </summary>
        class PdfClusterInfo
        {
            public int StartIndex { get { return startIndex; } }

            public int Length { get { return endIndex - startIndex + 1; } }

            readonly int startIndex;
            readonly int endIndex;

            public PdfClusterInfo(int startIndex, int endIndex)
            {
                this.startIndex = startIndex;
                this.endIndex = endIndex;
            }
        }

        string IPdfGlyphPlacementInfo.GetReorderedString(string sourceString)
        {
            // Reverses the string char by char, matching the reversed glyph order PerformMapping
            // uses for right-to-left runs.
            return isRTL ? new string(sourceString.Reverse().ToArray()) : sourceString;
        }
        #endregion
    }
}
