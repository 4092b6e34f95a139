// Stand-in for the DX Atlas custom layer collection: keeps the layers it creates.
using System.Collections.Generic;

namespace DxAtlas
{
    public class CustomLayerList
    {
        private readonly List<CustomLayer> layers = new List<CustomLayer>();

        public int Count
        {
            get { return layers.Count; }
        }

        public CustomLayer this[int index]
        {
            get { return layers[index]; }
        }

        public CustomLayer Add(EnumLayerKind kind)
        {
            CustomLayer layer = new CustomLayer(kind);
            layers.Add(layer);
            return layer;
        }

        public void Clear()
        {
            layers.Clear();
        }
    }
}
