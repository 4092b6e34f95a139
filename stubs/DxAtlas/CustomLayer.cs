// Stand-in for a DX Atlas custom layer: keeps its settings and the data handed to it.
namespace DxAtlas
{
    public class CustomLayer
    {
        public CustomLayer(EnumLayerKind kind)
        {
            Kind = kind;
        }

        public EnumLayerKind Kind { get; private set; }
        public EnumColor BrushColor { get; set; }
        public EnumColor PenColor { get; set; }
        public sbyte AreaBrightness { get; set; }
        public int PointSize { get; set; }
        public bool Visible { get; set; }
        public bool LabelsTransparent { get; set; }
        public bool OffsetLabel { get; set; }

        /// <summary>
        /// The last value given to SetData.
        /// </summary>
        public object Data { get; private set; }

        public string GlyphFile { get; private set; }
        public int GlyphArg1 { get; private set; }
        public int GlyphArg2 { get; private set; }

        public void SetData(object data)
        {
            Data = data;
        }

        public void LoadGlyphsFromFile(string fileName, int arg1, int arg2)
        {
            GlyphFile = fileName;
            GlyphArg1 = arg1;
            GlyphArg2 = arg2;
        }
    }
}
