using GMTool;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using SolbeTec.Core.Utils;

namespace FendaRen.Config {
    /// <summary>
    /// Provides methods to support the code editor
    /// </summary>
    public class CodeDefinition {
        /// <summary>
        /// A delegate type for checking feature enabled status
        /// </summary>
        /// <param name="_feature">the feature name to check</param>
        public delegate bool FeatureEnabledCheckStrategy( string _feature, bool enabledIfFlagIsNullOrEmpty = false );

        /// <summary>
        /// Gets or sets the feature enabled check strategy for the code definition
        /// </summary>
        public static FeatureEnabledCheckStrategy featureEnabledCheckStrategy { get; set; }

        /// <summary>
        /// Base definition has no descriptions, so every file gets an empty string; subclasses
        /// override this to supply one.
        /// </summary>
        public virtual string GetCodeDescription( string _filename )
        {
            return string.Empty;
        }
        #region Member Variables

        public WeakEvent<System.Action<string>> OnDocumentParsed = new WeakEvent<System.Action<string>>();
        public WeakEvent<System.Action> OnReferencesBuilt = new WeakEvent<System.Action>();
        public WeakEvent<System.Func<string, string>> OnFunctionArgsNotFound = new WeakEvent<System.Func<string, string>>();

        protected bool m_USSpelling;									// Whether american spelling

        protected Dictionary<string, FunctionSet> m_functionsUser;			// List of functions declared by the user and their argument string

        // Built in GML functions
        protected FunctionSet m_functions;								// Standard functions

        protected FunctionSet m_functionsAmerican;						// US Spelling differences
        protected FunctionSet m_functionsUK;							// UK Spelling differences
        protected FunctionSet m_variables;								// Built in variables
        protected FunctionSet m_variableInstance;						// built in object instances
        protected SymbolSet m_constants;								// Constants
        protected FunctionSet m_variablesAmerican;						// US Spelling differences
        protected SymbolSet m_constantsAmerican;						// US Spelling differences
        protected FunctionSet m_variablesUK;							// UK Spelling differences
        protected SymbolSet m_constantsUK;								// UK Spelling differences
        
        protected FunctionSet m_keywords;								// Built in keywords
        protected FunctionSet m_hiddenFunctions;						// Same as functions but hidden so not code completed

        protected FunctionSet m_obsoletes;								// Obsolete functions that are will be removed
        protected FunctionSet m_obsoletesUK;							// UK Spelling differences
        protected FunctionSet m_obsoletesAmerican;						// US Spelling differences
        protected Dictionary<string, StructDef> m_structs;				// Built in struct definitions

        // User code lists
        protected List<FunctionDef> m_varList;							// List of built in variables
        protected List<FunctionDef> m_varInstanceList;					// List of built in instance variables
        protected List<FunctionDef> m_varAmericanList;					// US Spelling differences
        protected List<FunctionDef> m_varUKList;						// UK Spelling differences
        protected List<string> m_constantList;							// List of built in constants
        protected List<string> m_constantAmericanList;					// US Spelling differences
        protected List<string> m_constantUKList;						// UK Spelling differences
        protected List<FunctionDef> m_keywordList;						// List of builtin keywords
        protected List<FunctionDef> m_functionList;						// List of builtin functions
        protected List<FunctionDef> m_builtinFunctionList;				// List of functions from the original format (sometimes updated with script changes)
        protected List<FunctionDef> m_functionAmericanList;				// US Spelling differences
        protected List<FunctionDef> m_functionUKList;					// UK Spelling differences
        protected List<FunctionDef> m_obsoleteList;						// List of obsolete built in functions
        protected List<FunctionDef> m_obsoleteUKList;					// UK Spelling differences
        protected List<FunctionDef> m_obsoleteAmericanList;				// US Spelling differences

        protected string m_lineCommentString;							// line header comment specifier string
        protected string[] m_globalCommentString;						// global comment start and end strings

        /// <summary>
        /// extension that this codedefinition applies to
        /// </summary>
        public string m_extension;
        private int m_checkDelayMs = 2000;

        #endregion

        /// <summary>
        /// Every set and dictionary is created here so the Add methods never see a null target. The
        /// sorted m_*List fields stay null until BuildSymbolLists runs.
        /// </summary>
        public CodeDefinition()
        {
            m_functions = new FunctionSet();
            m_functionsAmerican = new FunctionSet();
            m_functionsUK = new FunctionSet();
            m_variables = new FunctionSet();
            m_variableInstance = new FunctionSet();
            m_constants = new SymbolSet();
            m_variablesAmerican = new FunctionSet();
            m_constantsAmerican = new SymbolSet();
            m_variablesUK = new FunctionSet();
            m_constantsUK = new SymbolSet();
            m_keywords = new FunctionSet();
            m_obsoletes = new FunctionSet();
            m_obsoletesAmerican = new FunctionSet();
            m_hiddenFunctions = new FunctionSet();
            m_obsoletesUK = new FunctionSet();
            m_structs = new Dictionary<string, StructDef>();
            m_functionsUser = new Dictionary<string, FunctionSet>();

            //default comment symbols
            m_lineCommentString = "//";
            // Index 0 is the block comment start and index 1 the end. The two properties below
            // read both, so any replacement array must keep exactly two entries.
            m_globalCommentString = new string[] { "/*", "*/" };
        }

        #region Properties

        public string LineCommentString {
            get
            {
                return m_lineCommentString;
            }
        }

        public string GlobalCommentStartString {
            get
            {
                return m_globalCommentString[0];
            }
        }

        public string GlobalCommentEndString {
            get
            {
                return m_globalCommentString[1];
            }
        }
        #endregion

        /// <summary>
        /// Lazy: the reader is disposed only when enumeration finishes or is abandoned. A trailing
        /// newline yields no extra empty line, and a null _text throws once enumeration starts.
        /// </summary>
        protected IEnumerable<string> GetLines( string _text )
        {
            using (StringReader sr = new StringReader( _text )) {
                string str;
                while( ( str = sr.ReadLine() ) != null ) {
                    yield return str;
                }
            }
        }

        /// <summary>
        /// One keyword per line. The "//" test is made before trimming, so an indented comment line
        /// is added as a keyword.
        /// </summary>
        protected virtual void AddKeywords( string _keywords )
        {
            foreach( string keyword in GetLines(_keywords) ) {
                if( !keyword.StartsWith( "//" ) ) {
                    string trimmedKeyword = keyword.Trim();
                    if( trimmedKeyword.Length > 0 ) {
                        int argsIndex;
                        // "> 0" rather than ">= 0": a line that begins with '(' has no name part
                        // and is added whole. Example: "repeat(count)" gives name "repeat" and
                        // args "(count)".
                        if( ( argsIndex = trimmedKeyword.IndexOf('(') ) > 0 ) {
                            string strippedKeyword = trimmedKeyword.Substring( 0, argsIndex );
                            string args = trimmedKeyword.Substring( argsIndex );
                            m_keywords.Add( strippedKeyword, args );
                        }
                        else {
                            // A repeated keyword overwrites the earlier entry, so the last
                            // occurrence decides its args.
                            m_keywords.Add( trimmedKeyword );	// keyword without any arguments
                        }
                    }
                }
            }
        }

        // Add variables and functions to code completion sets
        protected virtual void AddSymbols( string _symbols )
        {
            // Carries across lines, so each member line attaches to the most recent "??" header.
            // Member lines that come before any header are dropped.
            StructDef structDef = null;

            foreach( string rawDefinition in GetLines(_symbols) ) {
                string definition = rawDefinition.Trim();
                if( definition.Length > 0 ) {
                    switch( definition[ 0 ] ) {
                        // A single leading '/' is enough to skip the line, not only "//".
                        case '#':	// skip definitions that start with # - denotes special keywords (eg. '#omit omit_me')
                        case '/':	// skip any '//' comment lines
                            break;

                        default:
                            // The header must have at least one character after "??".
                            // m_structs.Add throws if the same struct name appears twice.
                            if( definition.Length > 2 && definition[ 0 ] == '?' && definition[ 1 ] == '?' ) {	// check if it's a struct definition
                                structDef = new StructDef( definition.Substring( 2 ) );
                                m_structs.Add( structDef.Name, structDef );
                            }
                            else {	// otherwise must be a definition
                                // Feature flags must be resolved before the suffix checks below.
                                // An enabled "name^flag" loses its flag and becomes visible; a
                                // disabled one ends in '^' and so falls into the hidden branch.
                                definition = TrimByFeatureFlag( definition );

                                // Only the final character is tested. '&' is checked first, so an
                                // obsolete entry is never also filed as hidden.
                                bool isHidden = definition[ definition.Length - 1 ] == '^';
                                bool isObsolete = definition[ definition.Length - 1 ] == '&';

                                int argIndex;

                                if( isObsolete ) {
                                    FunctionSet newFuncList = m_obsoletes;
                                    // The spelling marks only count past position 0, and Replace
                                    // removes every occurrence, not just the first.
                                    if( definition.IndexOf('$') > 0 ) {
                                        definition = definition.Replace( "$", "" );
                                        newFuncList = m_obsoletesAmerican;
                                    }
                                    else if( definition.IndexOf( '£' ) > 0 ) {
                                        definition = definition.Replace( "£", "" );
                                        newFuncList = m_obsoletesUK;
                                    }

                                    // Drops the trailing '&' tested above. Any '$' or '£' has
                                    // already been removed, so the last character is still the
                                    // flag.
                                    definition = definition.Substring( 0, definition.Length - 1 );	// lose hidden or obsolete flag

                                    if( ( argIndex = definition.IndexOf('(') ) > 0  ) {	// has this definition got any arguments
                                        string strippedDefinition = definition.Substring( 0, argIndex );
                                        string args = definition.Substring( argIndex );
                                        newFuncList.Add( strippedDefinition, args );
                                    }
                                    else if( ( argIndex = definition.IndexOf( "[0..") ) > 0  ) {
                                        string strippedDefinition = definition.Substring( 0, argIndex );
                                        string args = definition.Substring( argIndex );
                                        newFuncList.Add( strippedDefinition, args );
                                    }
                                    else if( ( argIndex = definition.IndexOf('#') ) > 0  ) {
                                        string strippedDefinition = definition.Substring( 0, argIndex );
                                        newFuncList.Add( strippedDefinition, "" );
                                    }
                                    else {
                                        newFuncList.Add( definition );
                                    }
                                }

                                else if( isHidden ) {
                                    // Hidden entries have no US/UK variants, so a '$' or '£' here
                                    // stays part of the text.
                                    FunctionSet newFuncList = m_hiddenFunctions;
                                    // Removes the trailing '^', which is left either by the source
                                    // text or by TrimByFeatureFlag for a disabled feature.
                                    definition = definition.Substring( 0, definition.Length - 1 );	// lose hidden or obsolete flag

                                    if( ( argIndex = definition.IndexOf('(') ) > 0  ) {	// has this definition got any arguments
                                        string strippedDefinition = definition.Substring( 0, argIndex );
                                        string args = definition.Substring( argIndex );
                                        newFuncList.Add( strippedDefinition, args );
                                    }
                                    else if( ( argIndex = definition.IndexOf( "[0..") ) > 0  ) {
                                        string strippedDefinition = definition.Substring( 0, argIndex );
                                        string args = definition.Substring( argIndex );
                                        newFuncList.Add( strippedDefinition, args );
                                    }
                                    else if( ( argIndex = definition.IndexOf('#') ) > 0  ) {
                                        string strippedDefinition = definition.Substring( 0, argIndex );
                                        newFuncList.Add( strippedDefinition, "" );
                                    }
                                    else {
                                        newFuncList.Add( definition );
                                    }
                                }

                                else if( ( argIndex = definition.IndexOf('?') ) > 0 ) {	// struct member - ignore flags for now are they was a bit pointless
                                    // Members are silently lost when no "??" header has been seen
                                    // yet.
                                    if( definition.IndexOf('$') > 0 ) {
                                        if( structDef != null )
                                            structDef.MembersAmerican.Add( definition.Substring( 0, argIndex ).Replace( "$", "" ) );
                                    }
                                    else if( definition.IndexOf( '£' ) > 0 )
                                    {
                                        if( structDef != null )
                                            structDef.MembersBritish.Add( definition.Substring( 0, argIndex ).Replace( "£", "" ) );
                                    }
                                    else {
                                        if( structDef != null )
                                            structDef.Members.Add( definition.Substring( 0, argIndex ) );
                                    }
                                }

                                else if( ( argIndex = definition.IndexOf('#') ) > 0 ) {	// constant
                                    if( definition.IndexOf('$') > 0 ) {
                                        m_constantsAmerican.Add( definition.Substring( 0, argIndex ).Replace( "$", "" ) );
                                    }
                                    else if( definition.IndexOf( '£' ) > 0 )
                                    {
                                        m_constantsUK.Add( definition.Substring( 0, argIndex ).Replace( "£", "" ) );
                                    }
                                    else {
                                        m_constants.Add( definition.Substring( 0, argIndex ) );
                                    }
                                }

                                else if( ( argIndex = definition.IndexOf('(') ) > 0 ) {	// function
                                    string stripped = definition.Substring( 0, argIndex );
                                    string args = definition.Substring( argIndex );

                                    // remove '!' symbols - denotes no match for this overloaded function
                                    args = args.Replace( "!", "" );

                                    if( definition.IndexOf('$') > 0 ) {
                                        m_functionsAmerican.Add( stripped, args.Replace( "$", "" ) );
                                    }
                                    else if( definition.IndexOf( '£' ) > 0 )
                                    {
                                        m_functionsUK.Add( stripped, args.Replace( "£", "" ) );
                                    }
                                    else {
                                        m_functions.Add( stripped, args );
                                    }
                                }

                                else if( definition.Contains('*') ) {	// variable
                                    // The name runs up to the last '*'. Example: "health*" gives
                                    // "health".
                                    argIndex = definition.LastIndexOf('*');
                                    if( definition.IndexOf('$') > 0 ) {	// also check for US spelling flag
                                        m_variablesAmerican.Add( definition.Substring( 0, argIndex ).Replace( "$", "" ) );
                                    }
                                    else if( definition.IndexOf( '£' ) > 0 )
                                    {
                                        m_variablesUK.Add( definition.Substring( 0, argIndex ).Replace( "£", "" ) );
                                    }
                                    else if( definition.IndexOf( '@' ) > 0 )
                                    {
                                        m_variableInstance.Add( definition.Substring( 0, argIndex ).Replace( "@", "" ) );
                                    }
                                    else {
                                        m_variables.Add( definition.Substring( 0, argIndex ) );
                                    }
                                }

                                else if( ( argIndex = definition.IndexOf( "[0..") ) > 0  ) {
                                    string strippedDefinition = definition.Substring( 0, argIndex );
                                    string args = definition.Substring( argIndex );
                                    if( definition.IndexOf('$') > 0 ) {
                                        m_variablesAmerican.Add( strippedDefinition, args.Replace( "$", "" ) );
                                    }
                                    else if( definition.IndexOf( '£' ) > 0 )
                                    {
                                        m_variablesUK.Add( strippedDefinition, args.Replace( "£", "" ) );
                                    }
                                    else if( definition.IndexOf( '@' ) > 0 )
                                    {
                                        m_variableInstance.Add( definition.Substring( 0, argIndex ).Replace( "@", "" ) );
                                    }
                                    else {
                                        m_variables.Add( strippedDefinition, args );
                                    }
                                }

                                else {	// name with no $ or * (built in object/surface?)
                                    if( definition.IndexOf('$') > 0 ) {
                                        m_variablesAmerican.Add( definition.Replace( "$", "" ) );
                                    }
                                    else if( definition.IndexOf( '£' ) > 0 ) {
                                        m_variablesUK.Add( definition.Replace( "£", "" ) );
                                    }
                                    else if( definition.IndexOf( '@' ) > 0 ) {
                                        m_variableInstance.Add( definition.Replace( "@", "" ) );
                                    }
                                    else {
                                        m_variables.Add( definition );
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Trim feature flags from definitions so only enabled features appear in the code completion
        /// </summary>
        /// <param name="definition">yym definition</param>
        public static string TrimByFeatureFlag(string definition) 
        {
            // Only a definition with exactly one '^' is treated as flagged; with none, or with two
            // or more, it is returned unchanged. A bare trailing '^' also splits into two parts,
            // so the strategy is asked about an empty flag.
            string[] segments = definition.Split('^');
            if (segments.Length != 2)
            {
                return definition;
            }

            string definitionName = segments[0];
            string featureFlag = segments[1];

            // featureEnabledCheckStrategy must be assigned before any definition containing '^' is
            // loaded; a null delegate here throws NullReferenceException.
            if (featureEnabledCheckStrategy(featureFlag))
            {
                return definitionName;
            }

            // The '^' is put back so AddSymbols treats the entry as hidden. Example: "foo(x)^beta"
            // becomes "foo(x)" when "beta" is enabled, otherwise "foo(x)^".
            return definitionName + '^';
        }

        /// <summary>
        /// Called when project is closing and wishes to free up any resources it claimed
        /// </summary>
        public virtual void CloseProject()
        {
            // Do nothing
        }

        /// <summary>
        /// Searches the project for resources (sprites, objects etc) that match the symbol and returns it if found
        /// </summary>
        /// <param name="_type">The GML type of the symbol</param>
        /// <param name="_word">The string to match for</param>
        /// <param name="_context">The script/code currently being edited (may or may not be the same file as _script)</param>
        /// <param name="_script">The containing script/code of the resource</param>
        /// <param name="_line">The line in the script where the resource instance is defined (or zero if none).</param>
        /// <param name="_column">Column in the line where the resource instance is defined.</param>
        /// <returns>A resource of the supplied type or null if none found</returns>
        public virtual object GetResourceForSymbol(eSymbolType _type, string _word, string _context, out string _script, out int _line, out int _column)
        {
            // Out parameters must be assigned; these are the "not found" values overriders are
            // expected to keep.
            _line = 0;
            _column = 0;
            _script = "";
            return null;
        }

        // Builds functions into lists sorted alphabetically for use with code completion
        protected List<string> BuildSymbolList( SymbolSet _source )
        {
            // Capacity is preset to the set size to avoid regrowth. Sorting uses the default,
            // culture-sensitive string comparison.
            List<string> symbolList = new List<string>( _source.m_symbols.Count );

            foreach( string symbol in _source.m_symbols ) {
                symbolList.Add( symbol );
            }

            symbolList.Sort();

            return symbolList;
        }

        /// <summary>
        /// Takes a snapshot of the sets. It must run after AddKeywords and AddSymbols, and entries
        /// added later are not seen until this is called again.
        /// </summary>
        protected void BuildSymbolLists()
        {
            m_varList = m_variables.BuildFunctionList();
            m_varInstanceList = m_variableInstance.BuildFunctionList();
            m_varAmericanList = m_variablesAmerican.BuildFunctionList();
            m_varUKList = m_variablesUK.BuildFunctionList();
            m_constantList = BuildSymbolList( m_constants );
            m_constantAmericanList = BuildSymbolList( m_constantsAmerican );
            m_constantUKList = BuildSymbolList( m_constantsUK );
            m_keywordList = m_keywords.BuildFunctionList();
            m_functionList = m_functions.BuildFunctionList();
            // A separate copy, so UpdateFunctionList can rebuild m_functionList from it without
            // the user functions piling up.
            m_builtinFunctionList = new List<FunctionDef>(m_functionList);
            m_functionAmericanList = m_functionsAmerican.BuildFunctionList();
            m_functionUKList = m_functionsUK.BuildFunctionList();
            m_obsoleteList  = m_obsoletes.BuildFunctionList();
            m_obsoleteUKList  = m_obsoletesUK.BuildFunctionList();
            m_obsoleteAmericanList  = m_obsoletesAmerican.BuildFunctionList();
        }

        /// <summary>
        /// Clears existing user functions and adds all the different categories of function
        /// </summary>
        protected void UpdateFunctionList()
        {
            // Starting from the builtin copy on every call keeps repeated updates from duplicating
            // user functions. BuildSymbolLists must have run first, or this copy is made from null
            // and throws.
            m_functionList = new List<FunctionDef>( m_builtinFunctionList ); // start from a copy of the builtin functions

            foreach( KeyValuePair<string, FunctionSet> keyVal in m_functionsUser ) {
                // Empty user sets are skipped. User functions are appended after the builtins and
                // the combined list is not re-sorted.
                if( keyVal.Value.m_functions.Count > 0 ) {
                    List<FunctionDef> defs = keyVal.Value.BuildFunctionList();
                    m_functionList.AddRange( defs );
                }
            }
        }	

        /// <summary>
        /// Decides whether the code completer should offer resources or not (some Actionscript uses lots of dots in script names that makes code completion difficult and annoying)
        /// </summary>
        /// <returns>True if code completion should offer resources, false otherwise</returns>
        public virtual bool ShouldCodeCompleteOfferResources( string _context )
        {
            return true; // default offers, but scripting language may override the result
        }

        /// <summary>
        /// Decides whether the code completer should offer locally defined scripts or not (some Actionscript has explicit class syntax that makes it seem like multiple unrelated scripts in the same file)
        /// </summary>
        /// <returns>True if code completion should offer resources, false otherwise</returns>
        public virtual bool ShouldCodeCompleteOfferScripts(string _context)
        {
            return true; // default offers, but scripting language may override the result
        }

        /// <summary>
        /// Provides script name usage for an input symbol
        /// </summary>
        /// <param name="_name">Name of symbol to find info for</param>
        /// <returns>Usage string for the symbol (or null if none)</returns>
        public virtual object GetInfoForScript( string _name )
        {
            return null;
        }

        /// <summary>
        /// Reads the parsed code definition for a script name
        /// </summary>
        /// <param name="_name">Name of script to parse</param>
        /// <returns>AST script object or null if none found</returns>
        public virtual object GetParsedScriptResource(string _name)
        {
            return null;
        }

        /// <summary>
        /// Reads the parsed code definition for a file
        /// </summary>
        /// <param name="_filename">Name of file to parse</param>
        /// <returns>AST file object or null if none found</returns>
        public virtual object GetParsedCodeInfo(string _filename)
        {
            return null;
        }

        /// <summary>
        /// Returns the number of arguments for the script with the supplied symbol name
        /// </summary>
        /// <param name="_name">Name of script to find</param>
        /// <returns>Number of arguments in script or 0 if none found</returns>
        public virtual int GetNumArgsForScript(string _name)
        {
            return 0;
        }

        /// <summary>
        /// Finds the function arguments for a symbol with the supplied name
        /// </summary>
        /// <param name="_name">Symbol name to find</param>
        /// <returns>Function arguments or empty string if none found</returns>
        public virtual string GetFunctionArgs( string _name )
        {
            return string.Empty;	// must be overwritten by child to give valid info
        }

        /// <summary>
        /// Checks if a function specification is for a pre-built function
        /// This used when dumping scripts to a file to avoid writing pre-built functions
        /// </summary>
        /// <param name="_name">Script name to find</param>
        /// <returns>True if a in built function with the supplied name exists, false otherwise</returns>
        public virtual bool IsBuiltinFunction(string _name)
        {
            return false;	// can be overwritten by child to give valid info
        }

        /// <summary>
        /// Checks if a function specification is for a pre-built constant or not
        /// This used when dumping scripts to a file to avoid writing pre-built constants
        /// </summary>
        /// <param name="_name">Constant name to find</param>
        /// <returns>True if a in built constant with the supplied name exists, false otherwise</returns>
        public virtual bool IsBuiltinConstant(string _name)
        {
            return false;	// can be overwritten by child to give valid info
        }

        /// <summary>
        /// Checks if a function specification is for a pre-built variable or not
        /// This used when dumping scripts to a file to avoid writing pre-built variables
        /// </summary>
        /// <param name="_name">Variable name to find</param>
        /// <returns>True if a in built variable with the supplied name exists, false otherwise</returns>
        public virtual bool IsBuiltinVariable(string _name)
        {
            return false;	// can be overwritten by child to give valid info
        }

        /// <summary>
        /// Gets the all functions created by the user
        /// </summary>
        /// <returns>Enumerable list containing the user functions, or null by default</returns>
        public virtual IEnumerable<KeyValuePair<string, FunctionSet>> GetUserFunctions()
        {
            return null;	// can be overwritten by child to give valid info
        }

        /// <summary>
        /// Finds out if this code definition allows for collapsing regions of code
        /// </summary>
        /// <returns>True if this code allows code collapsing, false otherwise</returns>
        public virtual bool AllowCodeFolding()
        {
            return true;	// by default create regions
        }

        /// <summary>
        /// Retrieves list of all regions in a script
        /// </summary>
        /// <param name="_name">Name of script to find</param>
        /// <returns>List of script regions or null if none found</returns>
        public virtual List<RegionDef> GetRegionsForScript( string _name, out int _numErrors, out int _numRegionErrors )
        {
            // Both error counts are zero whenever no regions are returned.
            _numErrors = _numRegionErrors = 0;
            return null;
        }

        /// <summary>
        /// Decides whether the supplied script has been parsed or not
        /// </summary>
        /// <param name="_scriptFile">File containing script to check</param>
        /// <returns>True if it's already been parsed, false otherwise</returns>
        public virtual bool IsParsed( string _scriptFile )
        {
            return false;	// can be overwritten by child to give valid info
        }

        /// <summary>
        /// Determines how regions are parsed for this file type
        /// </summary>
        /// <returns>True to be parsed manually, false to be parsed automatically by the editor</returns>
        public virtual bool ManualRegionParse()
        {
            return false;
        }

        /// <summary>
        /// Requests that script references are rebuilt; does nothing by default.
        /// </summary>
        public virtual void RequestBuildReferences()
        {
        }

        #region Embedded Struct Definitions

        /// <summary>
        /// Value type: copies taken from a list are independent, so editing one does not change the
        /// list entry.
        /// </summary>
        public struct FunctionDef {
            public string Name;
            public string Args;

            public FunctionDef( string _name, string _args )
            {
                Name = _name;
                Args = _args;
            }
        }

        public class SymbolSet {
            /// <summary>
            /// A HashSet, so adding a duplicate constant is a no-op.
            /// </summary>
            public HashSet<string> m_symbols = new HashSet<string>();
		
            public void Add( string _name )
            {
                m_symbols.Add( _name );
            }

            public bool Find( string _name )
            {
                return m_symbols.Contains( _name );
            }
        }

        public class FunctionSet {
            public Dictionary<string, string> m_functions = new Dictionary<string, string>();

            public void Add( string _fname )
            {
                // The indexer assigns rather than Add, so a duplicate name overwrites instead of
                // throwing. The last definition read wins.
                m_functions[_fname] = string.Empty;
            }

            /// <param name="_args">Argument string is fully parsed by caller code as GML.</param>
            public void Add( string _fname, string _args )
            {
                m_functions[_fname] = _args;
            }

            public bool Find( string _fname )
            {
                return m_functions.ContainsKey( _fname );
            }

            public bool Find( string _fname, out string _args )
            {
                _args = null;
                // TryGetValue already sets _args to null on a miss; the assignment above only
                // satisfies definite assignment.
                return m_functions.TryGetValue( _fname, out _args );
            }

            internal List<FunctionDef> BuildFunctionList()
            {
                List<FunctionDef> functionList = new List<FunctionDef>( m_functions.Count );

                foreach( var function in m_functions ) {
                    functionList.Add( new FunctionDef( function.Key, function.Value ) );
                }

                // Sorted by name alone, so the order of the argument strings plays no part.
                functionList.Sort( delegate( CodeDefinition.FunctionDef a, CodeDefinition.FunctionDef b )
			{
				return a.Name.CompareTo( b.Name );
			});

                return functionList;
            }
        }

        public class RegionDef {
            public int StartLine;
            public int EndLine;
            public string Tag;

            public RegionDef( string _tag, int _startLine, int _endLine )
            {
                Tag = _tag;
                StartLine = _startLine;
                EndLine = _endLine;
            }

            public int CompareTo( RegionDef _other )
            {
                // Negative when this region starts earlier. The subtraction is valid only while
                // both line numbers are non-negative ints well inside range.
                return StartLine - _other.StartLine;
            }
        }

        public class StructDef {
            public string Name;
            public FunctionSet Members;
            public FunctionSet MembersAmerican;
            public FunctionSet MembersBritish;

            public StructDef( string _name )
            {
                Name = _name;
                // Members use FunctionSet only for name lookup; AddSymbols never gives them args,
                // so their args are always empty.
                Members = new FunctionSet();
                MembersAmerican = new FunctionSet();
                MembersBritish = new FunctionSet();
            }
        }
        #endregion
    }
}
