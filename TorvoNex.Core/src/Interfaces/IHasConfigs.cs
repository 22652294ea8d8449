namespace TorvoNex.Core.Interfaces
{public interface IHasConfigs
{string Name { get; }bool Save();bool Load();}}
