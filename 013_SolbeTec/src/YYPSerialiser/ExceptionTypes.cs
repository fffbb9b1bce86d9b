using System;
using System.Collections.Generic;

namespace SolbeTec.Resources.YYPSerialiser.ExceptionTypes
{
    /// <summary>The failures of one project load, together.</summary>
    public class YYPSerialiserLoadingAggregateException : Exception
    {
        public IReadOnlyList<Exception> Exceptions { get; }

        public YYPSerialiserLoadingAggregateException(string _message, IReadOnlyList<Exception> _exceptions) : base(_message)
        {
            Exceptions = _exceptions;
        }
    }

    /// <summary>A prefab library a project links to is not found in the prefab search paths.</summary>
    public class PrefabLocatorException : Exception
    {
        public string PrefabId { get; }

        public PrefabLocatorException(string _prefabId, string _message) : base(_message)
        {
            PrefabId = _prefabId;
        }
    }
}
