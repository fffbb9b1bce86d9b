/*
 * Bit flags for operating systems; All combines the three (value 7).
 */
using System;

namespace SolbeTec.Plugins.InstallPackageCollection;

[Flags]
public enum Platforms
{
    None    = 0,
    Windows = 1 << 0,
    Linux   = 1 << 1,
    MacOs   = 1 << 2,
    All     = Windows | Linux | MacOs,
}
