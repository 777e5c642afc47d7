// Stands in for the UnityDebugger plug-in: src only names UnityDebugger.Debugger in a using alias.
namespace UnityDebugger
{
    public class Debugger
    {
    }
}
