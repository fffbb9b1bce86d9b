/*
 * Checks model property values against their DataAnnotations attributes and reports the first
 * failure through the static OnValidationError event as a localised title, a message and a
 * preference key. The null case is handled first through LocalisedRequiredAttribute. Each
 * remaining attribute is then tried alone, and the first one that fails ends the check. The
 * attribute classes here replace their error text with a localised string, count list items for
 * length rules, match MVC controller or view types, and check file and group names, writing
 * rejections to StudioConsole. Static helpers test and repair variable-style names and a set of
 * reserved device names.
 */
using System;
using System.Collections.Generic;
using SolbeTec.Core.Utils;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using SolbeTec.TextEditor;
using SolbeTec.GMLParserLibrary;


namespace SolbeTec.MVC
{
    public static class Validation
    {
        /// <summary>
        /// Returns true when the value passes every check. With _throwValidationError false,
        /// failures are still written to the console but no event is raised.
        /// </summary>
        public static bool Validate<T>(T _value, PropertyInfo _propertyInfo, ModelBase _model, bool _throwValidationError = true)
        {
            bool isValidValue = true;

            // Check null requirement
            if (_value == null) {
                // A null value fails only when the property has LocalisedRequiredAttribute;
                // without it, null counts as valid and still goes through the attribute loop
                // below.
                LocalisedRequiredAttribute requiredAttribute = _propertyInfo.GetCustomAttribute<LocalisedRequiredAttribute>();
                isValidValue = (requiredAttribute == null);

                if (!isValidValue)
                {
                    // The attribute formats its message with the literal name "null".
                    string errorMessage = requiredAttribute.FormatErrorMessage("null");
                    Console.WriteLine(errorMessage);

                    if (_throwValidationError)
                    {
                        if (OnValidationError.HasListeners)
                        {
                            OnValidationError.Throw(
                                Language.GetString("Validation_Error"),
                                errorMessage,
                                requiredAttribute.DontShowWarningPreference);
                        }
                    }
                }
            }

            if (isValidValue)
            {
                // Further check attributes on the property
                System.ComponentModel.DataAnnotations.ValidationContext context = new System.ComponentModel.DataAnnotations.ValidationContext(_model);
                // LocalisedRequiredAttribute derives from ValidationAttribute, so for non-null
                // values it is checked again inside this loop.
                IEnumerable<ValidationAttribute> validationAttributes = _propertyInfo.GetCustomAttributes<System.ComponentModel.DataAnnotations.ValidationAttribute>();

                List<System.ComponentModel.DataAnnotations.ValidationResult> results = new List<System.ComponentModel.DataAnnotations.ValidationResult>(1);
                // One reusable list holding a single slot: each pass puts the current attribute in
                // slot 0, so TryValidateValue checks that attribute alone and its results can be
                // tied to it.
                List<System.ComponentModel.DataAnnotations.ValidationAttribute> validators = new List<System.ComponentModel.DataAnnotations.ValidationAttribute>(1){ null };

                foreach (System.ComponentModel.DataAnnotations.ValidationAttribute validationAttribute in validationAttributes)
                {
                	results.Clear();
					validators[0] = validationAttribute;

                    // This function only works if the attributes are supplied, so we are supplying the attribute being checked on its own
                    isValidValue = System.ComponentModel.DataAnnotations.Validator.TryValidateValue(_value, context, results, validators);

                    if (!isValidValue)
                    {
                        string errorMessage = Language.GetString("Validation_Error");
                        string preference = null;
                        string error = null;

                        // Every result is written to the console, but only the first non-empty
                        // message becomes the reported error.
                        foreach (System.ComponentModel.DataAnnotations.ValidationResult validationResult in results)
                        {
                        	string resultMessage = validationResult.ToString();
                            Console.WriteLine(resultMessage);
                            if(string.IsNullOrEmpty(error))
                            	error = resultMessage;
                        }

                        if (_throwValidationError && OnValidationError.HasListeners)
                        {
							// The preference key is passed only for attributes that implement
							// IEvdaRenValidationAttribute; for others it stays null.
							IEvdaRenValidationAttribute evdarenAttribute = validationAttribute as IEvdaRenValidationAttribute;
							if(evdarenAttribute != null)
								preference = evdarenAttribute.DontShowWarningPreference;

							OnValidationError.Throw(errorMessage, error, preference);
                        }
                        // Stops at the first failing attribute, so each call raises at most one
                        // event and returns false.
                        break;
                    }
                }
            }

            return isValidValue;
        }
		

		/// <summary>
		/// Lower-cases the name and matches it whole against a fixed list of eleven device names,
		/// so "COM1" is reserved but "con.txt" and "com5" are not.
		/// </summary>
		public static bool IsReservedFileName(string _name)
		{
			string temp = _name.ToLower();
			if(temp == "con" ||
				temp == "prn" ||
				temp == "aux" ||
				temp == "nul" ||
				temp == "com1" ||
				temp == "lpt1" ||
				temp == "lpt2" ||
				temp == "lpt3" ||
				temp == "com2" ||
				temp == "com3" ||
				temp == "com4")
			{
				return true;
			}
				return false;
		}
		public static bool IsValidVariableName(string _name)
		{
   	        // An ASCII letter or underscore, then any mix of ASCII letters, digits and
   	        // underscores.
   	        string pattern = @"^[a-zA-Z_][a-zA-Z0-9_]*$";
			// Checked before IsReservedFileName, which would fail on a null name.
			if(string.IsNullOrEmpty(_name))
				return false;
			if(IsReservedFileName(_name))
				return false;

			Regex r = new Regex(pattern);
			// Example: "_a1" passes, "1a" fails the pattern and "aux" matches it but was rejected
			// above as reserved.
			return r.IsMatch(_name);
		}

		/// <summary>
		/// Returns the name unchanged when it is already valid; otherwise repairs it in the steps
		/// below.
		/// </summary>
		public static string MakeValidVariableName(string _name)
		{
            if (IsValidVariableName(_name))
            {
                return _name;
            }

            // Reserved names are only prefixed: "nul" becomes "_nul" and the character pass below
            // is skipped.
            if (IsReservedFileName(_name))
            {
                _name = "_" + _name;
                return _name;
            }

            // Cannot begin with a digit
            if(System.Text.RegularExpressions.Regex.IsMatch(_name, "^[0-9]"))
                _name = "_" + _name;

			// Example: "1 my-var" is prefixed to "_1 my-var", then the space and hyphen become
			// underscores, giving "_1_my_var".
			string cleanName = "";
			// iterate characters in name
			foreach(char c in _name)
			{
				// invalidate only if not change already
				if(char.IsDigit(c) ||
					((char.ToLower(c) >= 'a' && char.ToLower(c) <= 'z') ||
					c == '_'))
				{
					cleanName += c;
				}
				else
				{
					cleanName += '_';
				}
			}
			return cleanName;
		}
		
        /// <summary>
        /// Arguments are the localised title, the error message and the preference key, which may
        /// be null.
        /// </summary>
        public static WeakEvent<Action<string, string, string>> OnValidationError = new WeakEvent<Action<string, string, string>>();
    }

	/// <summary>
	/// Validation Attribute to check value meets a minimum length.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedMinLengthAttribute : System.ComponentModel.DataAnnotations.MinLengthAttribute, IEvdaRenValidationAttribute
	{
		/// <summary>
		/// Key passed to Language.GetString; an empty string keeps the standard message.
		/// </summary>
		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }

		public LocalisedMinLengthAttribute(int _minLength)
			: base(_minLength)
		{
		}

		/// <see cref="ValidationAttribute.FormatErrorMessage"/>
		public override string FormatErrorMessage(string _name)
		{
			// The localised text is stored in ErrorMessage, so the base formatting fills in the
			// property name.
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return base.FormatErrorMessage(_name);
		}
		
		public override bool IsValid(object _value)
		{
			// Non-list values such as strings use the standard length rule; lists, arrays
			// included, are checked by item count.
			if (!(_value is System.Collections.IList))
			{
				return base.IsValid(_value);
			}
			// For lists the count must be at least Length, as in the base rule, so a
			// list of exactly Length items passes.
			return ((System.Collections.IList)_value).Count >= base.Length;
		}

	}

	/// <summary>
	/// Validation Attribute to check value does not exceed a maximum length.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedMaxLengthAttribute : System.ComponentModel.DataAnnotations.MaxLengthAttribute, IEvdaRenValidationAttribute
	{
		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }
		
		public LocalisedMaxLengthAttribute(int _maxLength)
			: base(_maxLength)
		{
		}

		/// <see cref="ValidationAttribute.FormatErrorMessage"/>
		public override string FormatErrorMessage(string _name)
		{
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return base.FormatErrorMessage(_name);
		}

		public override bool IsValid(object _value)
		{
			// Same split as LocalisedMinLengthAttribute, with the count compared against the upper
			// bound.
			if (!(_value is System.Collections.IList))
			{
				return base.IsValid(_value);
			}
			// For lists the count must not exceed Length, so a list of exactly Length items
			// passes.
			return ((System.Collections.IList)_value).Count <= base.Length;
		}
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedMVCTypeAttribute : ValidationAttribute, IEvdaRenValidationAttribute
	{
		/// <summary>
		/// Either type stays null if no type with the built name is found.
		/// </summary>
		private Type m_requiredTypeController;
		private Type m_requiredTypeView;
		private bool m_checkParentType;
		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }
		
		public LocalisedMVCTypeAttribute(string _type, bool _checkParentType)
		{
			// Example: a _type of "Sprite" looks up "SolbeTec.MVCFormat.Sprite_Controller" and
			// "SolbeTec.MVCFormat.Sprite_View".
			m_requiredTypeController = System.Type.GetType("SolbeTec.MVCFormat." + _type + "_Controller");
			m_requiredTypeView = System.Type.GetType("SolbeTec.MVCFormat." + _type + "_View");
			m_checkParentType = _checkParentType;
		}

		public override string FormatErrorMessage(string _name)
		{
			
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			// The message template gets the property name as {0}, the controller type name as {1},
			// and either the localised "or inherits" text or an empty string as {2}.
			return string.Format(ErrorMessage, _name, m_requiredTypeController.ToString(), (m_checkParentType) ? SolbeTec.Core.Utils.Language.GetString("Validate_MVCType_OrInherits") : "");
		}

		public override bool IsValid(object _value)
		{
			// Null is accepted here, so a required value needs its own LocalisedRequiredAttribute.
			if (_value == null)
			{
				return true;
			}

			if (_value is System.Collections.IList)
			{
				System.Collections.IList list = (System.Collections.IList)_value;

				bool checker = true;
				// Every element must be non-null and match; an empty list passes.
				for (int i = 0, count = list.Count; i < count; ++i)
				{
					checker &= (list[i] != null) && InternalIsValid(list[i]);
				}

				return checker;
			}

			return InternalIsValid(_value);
		}

		protected bool InternalIsValid(object _value)
		{
			// With the parent check on, instances of derived types pass; without it, the runtime
			// type must equal the controller or view type exactly.
			if (m_checkParentType)
			{
				return m_requiredTypeController.IsInstanceOfType(_value) || m_requiredTypeView.IsInstanceOfType(_value);
			}
			return _value.GetType() == m_requiredTypeController || _value.GetType() == m_requiredTypeView;
		}
	}

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class LocalisedStringLengthAttribute : System.ComponentModel.DataAnnotations.StringLengthAttribute, IEvdaRenValidationAttribute
    {
		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }

        public LocalisedStringLengthAttribute(int _maximumLength) : base(_maximumLength)
        {
        }

		public LocalisedStringLengthAttribute(int _minimumLength, int _maximumLength) : base(_maximumLength)
		{
			// The maximum goes to the base constructor and the minimum is set through its
			// MinimumLength property.
			MinimumLength = _minimumLength;
        }

        /// <see cref="ValidationAttribute.FormatErrorMessage"/>
        public override string FormatErrorMessage(string _name)
        {
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
            return base.FormatErrorMessage(_name);
        }
	}

	/// <summary>
	/// Validation Attribute to check that a value is present.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedRequiredAttribute : System.ComponentModel.DataAnnotations.RequiredAttribute, IEvdaRenValidationAttribute
	{
		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }

		public LocalisedRequiredAttribute()
		{
		}

		/// <see cref="ValidationAttribute.FormatErrorMessage"/>
		public override string FormatErrorMessage(string _name)
		{
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return base.FormatErrorMessage(_name);
		}
	}

	/// <summary>
	/// Validation Attribute to check value is in given range.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedRangeAttribute : System.ComponentModel.DataAnnotations.RangeAttribute, IEvdaRenValidationAttribute
	{
		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }

		/// <summary>
		/// The three constructors match the double, int and type-with-string-bounds forms of
		/// RangeAttribute.
		/// </summary>
		public LocalisedRangeAttribute(double _minimum, double _maximum) : base(_minimum, _maximum)
		{
		}

		public LocalisedRangeAttribute(int _minimum, int _maximum) : base(_minimum, _maximum)
		{
		}

		public LocalisedRangeAttribute(Type _type, string _minimum, string _maximum) : base(_type, _minimum, _maximum)
		{
		}

		/// <see cref="ValidationAttribute.FormatErrorMessage"/>
		public override string FormatErrorMessage(string _name)
		{
			
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return base.FormatErrorMessage(_name);
		}
	}



	/// <summary>
	/// Inherit base class validation getting name validator 
	/// to be shared among the validators
	/// </summary>
	public class ValidationAttributeAndName :
	ValidationAttribute
	{
		public bool IsValidVariableName(string _name)
		{
			return Validation.IsValidVariableName(_name);
		}

		/// <summary>
		/// Returns false when no project is loaded or when the text parses as an expression with no
		/// errors; otherwise it returns true and the name is treated as reserved.
		/// </summary>
		protected bool IsValueKeyword(string _value)
		{
			bool result = true;
			if (ResourceManager.IsProjectLoaded())
			{
				if (!(ResourceManager.ProjectController.option_ecma))
				{
					GMLParser parser;
					parser = GMLParserFactory.New();
					// Parses the name as a single GML expression; a keyword used alone fails to
					// parse and so reports errors.
					GMLInfo root = parser.ParseExpression(_value, false, false);
					if (root.m_errors.Count == 0)
						result = false;
				}
			}
			else
				result = false;
			return (result);
		}
	}

	/// <summary>
	/// Validation Attribute to check source file name can be stored.
	/// </summary>
	public class LocalisedValidTargetFilenameAttribute : ValidationAttribute
	{	
		public string LocaliseErrorMessage { get; set; }

		public bool IsValidFilename(string _name)
		{
			if (string.IsNullOrEmpty(_name))
			{
				return false;
			}

			// Valid when non-empty and free of every character the platform forbids in file names.
			return (-1 == _name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()));
		}

		/// <summary>
		/// Returns Success only when no check set a message; a context object that is not a
		/// ModelBase is always rejected.
		/// </summary>
		protected override ValidationResult IsValid(object _value, System.ComponentModel.DataAnnotations.ValidationContext _context)
		{
			string path = _value as string;
			ModelBase resource = _context.ObjectInstance as ModelBase;
			string txt = string.Empty;
			if (resource != null)
			{
				// Checks run in this order and only the first match is reported: a leading digit,
				// then empty or forbidden characters, then a reserved device name.
				if(!string.IsNullOrEmpty(path) && Char.IsDigit(path[0]))
				{
					txt = Language.GetString("InvalidIncludedFileName_Digit", new object[]{path});
				}
				else if (!IsValidFilename(path))
                {
                    // LocaliseErrorMessage is a string key, with the path passed as its format
                    // argument.
                    txt = Language.GetString(LocaliseErrorMessage, new object[]{path}); 
				}
				else if (Validation.IsReservedFileName(path))
                {
                    txt = Language.GetString("InvalidName_KeywordReserved", new object[]{path});
				}
			}
			else
			{
				txt = Language.GetString("InvalidName_InvalidModel");
			}
			if (txt == string.Empty)
			{
				return ValidationResult.Success;
			}
			// Every rejection is also written to StudioConsole.
			StudioConsole.WriteLine(txt);
			return new ValidationResult(txt);
		}
	}

	/// <summary>
	/// Validation Attribute to check filename 
	/// </summary>
	public class LocalisedValidFilenameAttribute : ValidationAttribute
	{	
		public string LocaliseErrorMessage { get; set; }
		public bool IsValidFilename(string _name)
		{
			if (string.IsNullOrEmpty(_name))
			{
				return false;
			}

			return (-1 == _name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()));
		}

		/// <summary>
		/// Same as LocalisedValidTargetFilenameAttribute without the leading-digit rule.
		/// </summary>
		protected override ValidationResult IsValid(object _value, System.ComponentModel.DataAnnotations.ValidationContext _context)
		{
			string name = _value as string;
			ModelBase resource = _context.ObjectInstance as ModelBase;
			string message = string.Empty;
			if (resource != null)
			{
				if (!IsValidFilename(name))
				{
					message = Language.GetString(LocaliseErrorMessage, new object[]{name});
				}
				else if (Validation.IsReservedFileName(name))
				{
					message = Language.GetString("InvalidName_KeywordReserved", new object[]{name});
				}
			}
			else
			{
				message = Language.GetString("InvalidName_InvalidModel");
			}
			if (message == string.Empty)
			{
				return ValidationResult.Success;
			}
			StudioConsole.WriteLine(message);
			return new ValidationResult(message);
		}
	}

	/// <summary>
	/// Validation Attribute to check group name is good for GM.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedValidGroupNameAttribute : 
		ValidationAttributeAndName
	{
		public string LocaliseErrorMessage { get; set; }

		/// <summary>
		/// Accepts only a ModelBase context and a name that is both a valid variable name and not
		/// reported as a keyword by IsValueKeyword.
		/// </summary>
		protected override ValidationResult IsValid(object _value, System.ComponentModel.DataAnnotations.ValidationContext _context)
		{
			string name = _value as string;
			ModelBase resource = _context.ObjectInstance as ModelBase;
			string txt;
			if (resource != null)
			{
				if(IsValidVariableName(name))
				{
					if (IsValueKeyword(name))
						txt = String.Format(Language.GetString("InvalidName_KeywordReserved"),name);
					else
						return ValidationResult.Success;
				}
				else
					txt = String.Format(Language.GetString("InvalidName_InvalidCharacters"),name);
			}
			else
			{
				txt = Language.GetString("InvalidName_InvalidModel");
			}
            StudioConsole.WriteLine(txt);
			return new ValidationResult(txt);
		}

	}
}
