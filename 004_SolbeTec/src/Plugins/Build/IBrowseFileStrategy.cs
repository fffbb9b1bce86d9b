/*
 * Single-method contract that browses from a given build path.
 */
using System;

namespace SolbeTec.Plugins.Build
{
    public interface IBrowseFileStrategy
    {
        void Browse(String buildPath);
    }
}
