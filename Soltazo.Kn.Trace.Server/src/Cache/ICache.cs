/*
 * Contract for storing and fetching a tile's pixel rows, keyed by its Tile.
 */
using Soltazo.Kn.Trace.Server.Wms;

namespace Soltazo.Kn.Trace.Server.Cache
{
    public interface ICache
    {
        bool IsExists(Tile tile);
        byte[][] GetTile(Tile tile);
        void Put(Tile tile, byte[][] data);
    }
}
