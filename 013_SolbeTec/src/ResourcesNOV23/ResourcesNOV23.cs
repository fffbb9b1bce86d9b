/*
 * Provides shared support code for the resource system: a single JSON serialiser configuration, a
 * contract resolver that fixes property order, a set of message routes that resource code calls
 * without knowing the UI, and name-based path helpers for options types. The JSON settings and
 * serialiser are built once, the first time JSONSerialiseInfo is touched, from the converters
 * registered in SerialiseInfo. MessageIO keeps its handlers in static delegates, so a host must
 * fill them, either itself or through SetDefaultMessageFunctions, before any Show call.
 */
using GMTool;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesNOV23
{
    public static class JSONSerialiseInfo
    {
        public const string VERSION_STAMP = "resourceVersion";
        public const string TYPENAME_STAMP = "resourceType";
        public const string ELEMENTNAME_STAMP = "elementType";

        public static readonly JsonSerializer DefaultSerialiser = null;
        public static readonly JsonSerializerSettings DefaultSettings = null;

        
        /// <summary>
        /// The settings are built first and the serialiser is then created from them, so the
        /// serialiser carries the resolver and every registered converter.
        /// </summary>
        static JSONSerialiseInfo()
        {
            DefaultSettings = new JsonSerializerSettings { Formatting = Formatting.Indented, ObjectCreationHandling = ObjectCreationHandling.Replace, ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor, ContractResolver = new OrderedContractResolver() };
            // Several entries in SerialiseInfo.Infos can share one converter instance; Distinct
            // keeps each instance only once in the list.
            DefaultSettings.Converters = SerialiseInfo.Infos.Values.Select(x => x.jsonConverter).Distinct().ToList();

            DefaultSerialiser = JsonSerializer.CreateDefault(DefaultSettings);
        }

        
    }
    public class OrderedContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type _type, MemberSerialization _memberSerialisation)
        {
            // LINQ OrderBy is a stable sort, so the second OrderBy decides the main order and the
            // first one breaks ties by name. For example, "b" and "c" with no Order and "a" with
            // Order 1 come out as b, c, a; a negative Order sorts before the unordered properties.
            return base.CreateProperties(_type, _memberSerialisation).OrderBy(p => p.PropertyName).OrderBy(p => p.Order ?? 0).ToList();
        }
    }

    /// <summary>
    /// This class provides a way to work with IO messages that lets Resource code do so without depending on UI code.
    /// </summary>
    public static class MessageIO
    {
        /// <summary>
        /// Each Show method below calls its delegate directly, so the matching delegate must be
        /// assigned before that method is used.
        /// </summary>
        public static ShowWarningDelegate onShowWarning = null;
        public static ShowErrorDelegate onShowError = null;
        public static ShowFatalErrorDelegate onShowFatalError = null;
        public static ShowDebugInfoDelegate onShowDebugInfo = null;
        public static ShowInfoDelegate onShowInfo = null;
        public static ShowIDEMessageDelegate onShowIDEMessage = null;

        public enum IDEMessageType
        {
            Warning,
            Error,
            FatalError,
            Debug,
            Info
        }

        public delegate void ShowWarningDelegate(string _message);
        public delegate void ShowErrorDelegate(string _message);
        public delegate void ShowFatalErrorDelegate(string _message);
        public delegate void ShowDebugInfoDelegate(string _message);
        public delegate void ShowInfoDelegate(string _message);
        public delegate void ShowIDEMessageDelegate(IDEMessageType _type, string _title, string _message, string[] _args);

        public static void ShowWarning(string _message)
        {
            onShowWarning(_message);
        }
        public static void ShowError(string _message)
        {
            onShowError(_message);
        }
        public static void ShowFatalError(string _message)
        {
            onShowFatalError(_message);
        }
        public static void ShowDebugInfo(string _message)
        {
            onShowDebugInfo(_message);
        }
        public static void ShowInfo(string _message)
        {
            onShowInfo(_message);
        }
        public static void ShowIDEMessage(IDEMessageType _type, string _title, string _message, string[] _args)
        {
            onShowIDEMessage(_type, _title, _message, _args);
        }

        /// <summary>
        /// Replaces every handler with one that writes a prefixed line to the console, which lets
        /// resource code run without any UI attached.
        /// </summary>
        public static void SetDefaultMessageFunctions()
        {
            onShowWarning = (_message) => { Console.WriteLine("Core Resources : Warning - " + _message); };
            onShowError = (_message) => { Console.WriteLine("Core Resources : Error - " + _message); };
            onShowFatalError = (_message) => { Console.WriteLine("Core Resources : Fatal Error - " + _message); };
            onShowDebugInfo = (_message) => { Console.WriteLine("Core Resources : Debug Info - " + _message); };
            onShowInfo = (_message) => { Console.WriteLine("Core Resources : Info - " + _message); };
            // String.Join is given _args directly, so this default handler needs a non-null array.
            onShowIDEMessage = (_type, _title, _message, _args) => { Console.WriteLine("Core Resources : IDE Message - " + _title + " : " + _message + " ( " + String.Join(", ", _args) + " )"); };
        }
    }

    public sealed class OptionsPathFinder : IResourcePathSource
    {
        private readonly Type optionsType;

        internal OptionsPathFinder(Type optionsType)
        {
            this.optionsType = optionsType;
        }

        public string GetPath()
        {
            string optionsName = OptionsName;
            return $"options_{optionsName}.yy";
        }

        public string GetDirectory()
        {
            string optionsName = OptionsName;
            return FileIO.PathCombine("options", optionsName);
        }

        internal string OptionsName
        {
            get
            {
                // Every occurrence of "GM" and "Options" is removed, not only a prefix or suffix.
                // For example, a type named GMWindowsOptions gives "windows", so GetPath returns
                // "options_windows.yy" and GetDirectory combines "options" with "windows".
                return optionsType.Name.Replace("GM", "").Replace("Options", "").ToLower();
            }
        }
    }

    public sealed class OptionsListPathFinder
    {
        /// <summary>
        /// Each type is wrapped in an OptionsPathFinder and passed to ResourceBase.FindPathFor,
        /// giving one path per type in the same order as the input.
        /// </summary>
        public IList<string> FindOptionsPathsFor(IEnumerable<Type> optionsTypes)
        {
            return
                optionsTypes
                    .Select(type => new OptionsPathFinder(type))
                    .Select(ResourceBase.FindPathFor)
                    .ToList();
        }
    }
}
