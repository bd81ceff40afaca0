/*
 * Holds the display settings of one map label style: name, priority, rank, tint, font style and
 * weight, and a minimum and maximum tile level of detail. Objects are built only through the
 * internal constructor, and every setter is private, so a Style does not change after
 * construction. Name, priority and the level-of-detail range can be read only inside the assembly,
 * through the Get methods. Rank, colour and the font settings are public read-only properties.
 */
namespace Microsoft.Maps.Unity
{
    using Microsoft.Geospatial;
    using UnityEngine;

    /// <summary>
    /// A datatype for containing styles of map labels.
    /// </summary>
    public class Style
    {
        private string name;
        private int priority;
        private TileLevelOfDetail minLevelOfDetail;
        private TileLevelOfDetail maxLevelOfDetail;

        internal string GetName()
        {
            return name;
        }

        private void SetName(string value)
        {
            name = value;
        }

        internal int GetPriority()
        {
            return priority;
        }

        private void SetPriority(int value)
        {
            priority = value;
        }

        /// <summary>
        /// Gets the style's rank.
        /// </summary>
        public int Rank { get; private set; }

        /// <summary>
        /// Gets the style's tint.
        /// </summary>
        public Color Color { get; private set; }

        /// <summary>
        /// Gets the style's font style.
        /// </summary>
        public FontStyle FontStyle { get; private set; }

        /// <summary>
        /// Gets the style's font weight.
        /// </summary>
        public FontWeight FontWeight { get; private set; }

        internal TileLevelOfDetail GetMinLevelOfDetail()
        {
            return minLevelOfDetail;
        }

        private void SetMinLevelOfDetail(TileLevelOfDetail value)
        {
            minLevelOfDetail = value;
        }

        internal TileLevelOfDetail GetMaxLevelOfDetail()
        {
            return maxLevelOfDetail;
        }

        private void SetMaxLevelOfDetail(TileLevelOfDetail value)
        {
            maxLevelOfDetail = value;
        }

        /// <summary>
        /// Arguments are stored as given, without checks, so a null name or a minimum level above
        /// the maximum is kept as passed.
        /// </summary>
        internal Style(string name, int priority, int rank, Color color, FontStyle fontStyle, FontWeight fontWeight, TileLevelOfDetail minLevelOfDetail, TileLevelOfDetail maxLevelOfDetail)
        {
            SetName(name);
            SetPriority(priority);
            Rank = rank;
            Color = color;
            FontStyle = fontStyle;
            FontWeight = fontWeight;
            SetMinLevelOfDetail(minLevelOfDetail);
            SetMaxLevelOfDetail(maxLevelOfDetail);
        }
    }
}
