// Stand-in for the host application's plug-in API (the host itself can't be had here): just the
// members that SqlDalPlug uses.
using System.Reflection;

namespace OBMEVAN.Framework
{
    /// <summary>
    /// A plug-in that the host loads: the host sets Application, then calls Load, and UnLoad when it
    /// drops the plug-in.
    /// </summary>
    public class PluginBase
    {
        public Assembly PlugAssembly { get; set; }

        public Application Application { get; set; }

        public virtual void Load()
        {
        }

        public virtual void UnLoad()
        {
        }
    }
}
