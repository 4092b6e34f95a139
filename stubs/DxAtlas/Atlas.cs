// Stand-in for the DX Atlas COM program: keeps what the code sets and draws nothing.
// On Windows the real DX Atlas type-library interop takes its place.
namespace DxAtlas
{
    public class Atlas : IDxAtlasEvents_Event
    {
        private IDxAtlasEvents_MouseMovedEventHandler mouseMoved;

        public Atlas()
        {
            Map = new AtlasMap();
            Clock = new AtlasClock();
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Visible { get; set; }
        public AtlasMap Map { get; private set; }
        public AtlasClock Clock { get; private set; }

        // The stand-in never raises MouseMoved; it only keeps the handlers.
        public event IDxAtlasEvents_MouseMovedEventHandler MouseMoved
        {
            add { mouseMoved += value; }
            remove { mouseMoved -= value; }
        }
    }
}
