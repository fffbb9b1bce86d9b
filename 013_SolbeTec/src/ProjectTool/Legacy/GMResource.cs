/*
 * Base class giving resources a settable Name and a Dispose that does nothing unless overridden.
 */
using System;

namespace ProjectTool.Legacy
{
    public class GMResource : IDisposable
    {
        #region Properties

        public string Name { get; set; }

        #endregion

        #region Methods

        public virtual void Dispose() { }
        #endregion
    }
}
