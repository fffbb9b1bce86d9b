using System;
using SolbeTec.Core.Utils;

namespace SolbeTec.User
{
    /// <summary>The target (platform, device, runtime) the IDE builds for; OnTargetChanged is raised when it changes.</summary>
    public static class TargetManager
    {
        public static WeakEvent<Action> OnTargetChanged { get; } = new WeakEvent<Action>();
    }
}
