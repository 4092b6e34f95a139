/*
 * Declares an empty map layer type with only a parameterless constructor.
 */
using DxAtlas;

namespace ViewProp
{
    public class MapLayer
    {
        public MapLayer()
        {
        }
    }
}
