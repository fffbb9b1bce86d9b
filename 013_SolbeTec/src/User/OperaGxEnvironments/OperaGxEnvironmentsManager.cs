using System;
using SolbeTec.Core.Utils;

namespace SolbeTec.User.OperaGxEnvironments
{
    /// <summary>The publishing portal's environments.</summary>
    public enum EnvironmentType
    {
        Production,
        Staging,
    }

    /// <summary>
    /// Which environment of the publishing portal the IDE talks to (no file declares the class; written from its
    /// callers): production unless changed; OnGXEnvironmentChanged is raised with the new one.
    /// </summary>
    public static class OperaGxEnvironmentsManager
    {
        private static EnvironmentType ms_environment = EnvironmentType.Production;

        public static WeakEvent<Action<EnvironmentType>> OnGXEnvironmentChanged { get; } = new WeakEvent<Action<EnvironmentType>>();

        public static EnvironmentType OperaGXEnvironment
        {
            get => ms_environment;
            set
            {
                if (ms_environment == value)
                    return;
                ms_environment = value;
                OnGXEnvironmentChanged.Throw(value);
            }
        }
    }
}
