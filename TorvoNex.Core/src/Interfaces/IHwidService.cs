using TorvoNex.Core.Data;

namespace TorvoNex.Core.Interfaces
{public interface IHwidService
{string GetHwid();string GetShortHwid();HwidDetails GetDetails();bool VerifyHwid(string hwid);HwidMatchResult Compare(HwidDetails targetDetails);HwidDetails Refresh();}}
