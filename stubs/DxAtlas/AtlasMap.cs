// Stand-in for the DX Atlas map: keeps the map settings and the custom layers.
namespace DxAtlas
{
    public class AtlasMap
    {
        public AtlasMap()
        {
            CustomLayers = new CustomLayerList();
        }

        public EnumProjection Projection { get; set; }
        public float Zoom { get; set; }
        public float HomeLatitude { get; set; }
        public float HomeLongitude { get; set; }
        public float CenterLatitude { get; set; }
        public float CenterLongitude { get; set; }
        public bool ItuZonesVisible { get; set; }
        public bool CqZonesVisible { get; set; }
        public bool PrefixesVisible { get; set; }
        public bool GrayLineVisible { get; set; }
        public bool Dimmed { get; set; }
        public bool PinsVisible { get; set; }
        public CustomLayerList CustomLayers { get; private set; }

        // The stand-in draws nothing, so there is no redraw to hold back.
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }
    }
}
