/*
 * Holds the display color shared by chart items and derives the forms its consumers need: a
 * System.Drawing color and brush, a WPF color, a DxAtlas color value, and gradient and font
 * strings. Only the color's name is serialized, and the other forms are computed on each read. The
 * Colors table, keyed by System.Drawing color name, supplies the DxAtlas value and the chart
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace ViewProp
{
    [DataContract]
    public class ChartInfo
    {
        [DataMember] public bool IsEnabled { get; set; }
        [DataMember] public string Label { get; set; }
        /// <summary>
        /// Color itself is not a data member, so this name is what persists, and reading it back
        /// goes through Color.FromName.
        /// </summary>
        [DataMember] public string ColorName { get
        {
            return Color.Name;
        }
            set
            {
                Color = System.Drawing.Color.FromName(value);
            }
        }

        public System.Drawing.Color Color { get; set; }
        /// <summary>
        /// Each read creates a new SolidBrush, which the caller owns and which is disposable.
        /// </summary>
        public System.Drawing.Brush Brush
        {
            get
            {
                return new System.Drawing.SolidBrush(Color);
            }
        }

        public System.Windows.Media.Color WMColor { get { return Colors.SDtoWMColor(Color); } }
        /// <summary>
        /// Falls back to clBlack when ColorName has no entry in Colors.AllColors, for example
        /// Orange.
        /// </summary>
        public DxAtlas.EnumColor DxColor
        {
            get
            {
                Colors c= Colors.FromName(ColorName);
                return (c != null) ? c.DxColor : DxAtlas.EnumColor.clBlack;
            }
        }
        public String GradientStartColor { get { return ChartColors.GradientStartColor; } }
        public String GradientStopColor { get { return ChartColors.GradientStopColor; } }
        public String ChartFontColor { get { return ChartColors.ChartFontColor; } }

        // A name missing from AllColors falls back to black here too.
        Colors ChartColors { get { return Colors.FromName(ColorName) ?? Colors.AllColors[Color.Black.Name]; } }
    }

    class Colors
    {
        public String ColorName { get; set; }
        public System.Windows.Media.Color WMColor { get; set; }
        public System.Drawing.Color SDColor { get; set; }
        public DxAtlas.EnumColor DxColor { get; set; }
        public String GradientStartColor { get; set; }
        public String GradientStopColor { get; set; }
        public String ChartFontColor { get; set; }

        /// <summary>
        /// Every color used by CreateDefaultBands has an entry here.
        /// </summary>
        static public Dictionary<string, Colors> AllColors = new Dictionary<string, Colors>()
        {
            { Color.DarkGray.Name, new Colors(Color.DarkGray, DxAtlas.EnumColor.clGray) },
            { Color.Black.Name, new Colors(Color.Black, DxAtlas.EnumColor.clBlack) },
            { Color.Maroon.Name, new Colors(Color.Maroon, DxAtlas.EnumColor.clMaroon, "#FEE2E2") },
            { Color.Aqua.Name, new Colors(Color.Aqua, DxAtlas.EnumColor.clAqua, "#D4FFFF", null, "Black") },
            { Color.LightGray.Name, new Colors(Color.LightGray, DxAtlas.EnumColor.clSilver) },
            { Color.Yellow.Name, new Colors(Color.Yellow, DxAtlas.EnumColor.clYellow, "#FCECCA", "#EFC358", "Black") },
            { Color.Green.Name, new Colors(Color.Green, DxAtlas.EnumColor.clGreen, "#D4FFD4") },
            { Color.Fuchsia.Name, new Colors(Color.Fuchsia, DxAtlas.EnumColor.clFuchsia, "#FFB6E0", "#FF00FF", "Black") },
            { Color.Olive.Name, new Colors(Color.Olive, DxAtlas.EnumColor.clOlive, "#FEFED4", null, "Black") },
            { Color.Blue.Name, new Colors(Color.Blue, DxAtlas.EnumColor.clBlue, "#D8D8FE") },
            { Color.Purple.Name, new Colors(Color.Purple, DxAtlas.EnumColor.clPurple, "#F3ECF4") },
            { Color.Red.Name, new Colors(Color.Red, DxAtlas.EnumColor.clRed, "#FFD4D4", null, "Black") },
            { Color.Navy.Name, new Colors(Color.Navy, DxAtlas.EnumColor.clNavy, "#D8D8FE") },
            { Color.Lime.Name, new Colors(Color.Lime, DxAtlas.EnumColor.clLime, "#D4FFD4", null, "Black") },
            { Color.Gray.Name, new Colors(Color.Gray, DxAtlas.EnumColor.clGray) },
            { Color.Silver.Name, new Colors(Color.Silver, DxAtlas.EnumColor.clSilver) },
            { Color.Teal.Name, new Colors(Color.Teal, DxAtlas.EnumColor.clTeal) },
        };

        /// <summary>
        /// Static initializers run in textual order, so AllColors is already filled when its values
        /// are copied here.
        /// </summary>
        static public List<Colors> AllColorsList = AllColors.Values.ToList<Colors>();

        /// <summary>
        /// Omitted arguments give a LightGray gradient start, a stop equal to the color's own name,
        /// and the default font string. For example, Maroon passes only a start, so its stop
        /// becomes "Maroon"; Yellow overrides all three.
        /// </summary>
        public Colors(Color color, DxAtlas.EnumColor enc, string gradStart = "LightGray", string gradEnd = null, string fontColor = "#FFD6DCE8")
        {
            ColorName = color.Name;
            SDColor = color;
            WMColor = SDtoWMColor(color);
            DxColor = enc;
            GradientStartColor = gradStart;
            GradientStopColor = gradEnd ?? color.Name;
            ChartFontColor = fontColor;
        }

        /// <summary>
        /// Copies alpha, red, green and blue one to one.
        /// </summary>
        public static System.Windows.Media.Color SDtoWMColor(Color c)
        {
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Returns null for an absent name; a null name makes TryGetValue throw.
        /// </summary>
        public static Colors FromName(string name)
        {
            Colors c = null;
            AllColors.TryGetValue(name, out c);
            return c;
        }
    }
}
