using TorvoNex.Seafight.Enums;

namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// An item named by category and id. The default (NONE, 0) means no item.
/// </summary>
public readonly record struct DefaultItemKey(DefaultItemTypes Type, short Id);
