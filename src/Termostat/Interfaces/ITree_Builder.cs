using System;
using Termostat.Tree;

namespace Termostat.Interfaces
{
    /// <summary>
    /// Builds Tree from computer devices
    /// </summary>
    public interface ITree_Builder :IDisposable
    {
        /// <summary>
        /// The builder is IDisposable, so its owner must dispose it.
        /// </summary>
        DevTreeModel DTm { get; set; }
    }
}
