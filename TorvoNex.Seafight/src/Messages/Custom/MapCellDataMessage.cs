/*
 * Holds one map's static entry data: id, name, zone, minimum level, a type byte, and the token
 * item and count that WorldMapDefinitions' access check requires.
 */
using System.Collections.Generic;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Messages.Custom;

public class MapCellDataMessage
{
    public short mapId { get; set; }
    public string mapName { get; set; }
    public MapZonesTypes.MapZones zone { get; set; }
    public int minLevel { get; set; }
    public byte type { get; set; }
    public DefaultItemKey requiredItem { get; set; } = new (DefaultItemTypes.NONE,0);
    public long requiredItemAmount { get; set; }
    public List<PositionStub> doDefined { get; set; } = [ ];
}
