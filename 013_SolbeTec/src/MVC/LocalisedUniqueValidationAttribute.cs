using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;

using SolbeTec.Core.Utils;

using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVC
{

	/// <summary>
	/// Ensure that a folder name is properly formed. Does not check for uniqueness or existance of the folder, because apparently that's not good design.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedValidFolderNameAttribute : ValidationAttributeAndName
	{
		public string LocaliseErrorMessage { get; set; }

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			string value = _value as string;
			ModelBase ownerModel = _context.ObjectInstance as ModelBase;

			string errorMessage;

			if (ownerModel != null)
			{
				// Accepts only characters from U+0000 to U+024F, so "Café" passes and any Cyrillic
				// or CJK character fails. A null value fails
				// validation.
				var regex = new System.Text.RegularExpressions.Regex(@"^[\u0000-\u024F]*$");//unicode at least part of latin1
				if (value != null && regex.IsMatch(value))
				{
					return ValidationResult.Success;
				}
				else
				{
					// The localised message is formatted with the rejected name as {0}.
					errorMessage = string.Format(Language.GetString(LocaliseErrorMessage), value);
				}
			}
			else
			{
				errorMessage = Language.GetString("InvalidName_InvalidModel");
			}

			// We'll write the error message anyway, since the Validation is allowed to fail silently.
			StudioConsole.WriteLine(errorMessage);
			return new ValidationResult(errorMessage);

		}
	}

    /// <summary>
    /// Ensure that this resource's name is unique amongst all resources, as well as having a valid variable name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class LocalisedUniqueResourceNameAttribute : ValidationAttributeAndName, IEvdaRenValidationAttribute
    {
        public string LocaliseErrorMessage { get; set; }
        public string DontShowWarningPreference { get; set; }

        #region Methods

		public override string FormatErrorMessage(string _name)
		{
			// A null key still differs from "", so it is passed to Language.GetString; only an
			// empty string keeps the ErrorMessage already set.
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return string.Format(ErrorMessage, _name);
		}

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			string value = _value as string;
			ModelBase ownerModel = _context.ObjectInstance as ModelBase;

			string errorMessage;

			// First, check that this isn't one of the built in names that cannot be used.
			if (!Validation.IsReservedFileName(value))
			{
                if (ownerModel != null)
				{
                    if (IsValidVariableName(value))
					{
						// Uniqueness is checked against every resource reachable from the owner's
						// controller. The keyword test runs only after a name has passed both the
						// character and uniqueness checks.
						if (ResourceHelper.ValidateResourceNameIsUnique(value, ownerModel.controller as ControllerBase))
						{
							if (IsValueKeyword(value))
							{
								errorMessage = string.Format(Language.GetString("InvalidName_KeywordReserved"), value);
							}
							else
							{
								return ValidationResult.Success;
							}
						}
						else
						{
							errorMessage = string.Format(Language.GetString("InvalidName_NameInUse"), value);
						}
					}
					else
					{
						errorMessage = string.Format(Language.GetString("InvalidName_InvalidCharacters"), value);
					}
				}
				else
				{
					errorMessage = Language.GetString("InvalidName_InvalidModel");
				}
			}
			else
			{
				errorMessage = string.Format(Language.GetString("InvalidName_KeywordReserved"), value);
			}

			// We'll write the error message anyway, since the Validation is allowed to fail silently.
			StudioConsole.WriteLine(errorMessage);
			return new ValidationResult(errorMessage);
		}

		#endregion
	}

	/// <summary>
	/// Just checks that the layer name is valid.  Arguably should check for conflicts with the various Tilesets, but currently doesn't.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedUniqueLayerNameAttribute : ValidationAttributeAndName, IEvdaRenValidationAttribute
	{
		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }

		public override string FormatErrorMessage(string _name)
		{
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}

			return string.Format(ErrorMessage, _name);
		}

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			string value = _value as string;
			// Only a layer model is accepted here. A null owner fails validation below with the
			// configured message, not the invalid-model message.
			var ownerModel = _context.ObjectInstance as GMRLayer_Model;
			
			if (!IsValidVariableName(value))
			{
				// This overwrites the attribute's own configured key. Every later failure,
				// including a name clash on a later call, then reports the invalid-characters
				// message.
				LocaliseErrorMessage = "InvalidName_InvalidCharacters";
				return new ValidationResult(FormatErrorMessage(value));
			}

			// The layer's own controller and its room's controller are both passed, so the name is
			// checked within that room.
			if (ownerModel == null || !GMRoomHelper.ValidateLayerNameIsUnique(value, ownerModel.controller, ownerModel.m_ownerRoom.controller))
			{
				return new ValidationResult(FormatErrorMessage(value));
			}

			return ValidationResult.Success;
		}
	}

	/// <summary>
	/// Ensure that this extension function's name is unique amongst all resources, as well as having a valid variable name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedUniqueExtensionFunctionAttribute : ValidationAttributeAndName, IEvdaRenValidationAttribute
    {
        public string LocaliseErrorMessage { get; set; }
        public string DontShowWarningPreference { get; set; }

        #region Methods

		public override string FormatErrorMessage(string _name)
		{
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return string.Format(ErrorMessage, _name);
		}

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			string value = _value as string;
			ModelBase ownerModel = _context.ObjectInstance as ModelBase;

			string errorMessage;
			
            if (ownerModel != null)
			{
                if (IsValidVariableName(value))
				{
					// Function names are checked against other function names through the owner's
					// controller, not through the general resource-name check.
					if (ResourceHelper.ValidateFunctionNameIsUnique(value, ownerModel.controller as ControllerBase))
					{
						if (IsValueKeyword(value))
						{
							errorMessage = string.Format(Language.GetString("InvalidName_KeywordReserved"), value);
						}
						else
						{
							return ValidationResult.Success;
						}
					}
					else
					{
						errorMessage = string.Format(Language.GetString("InvalidName_NameInUse"), value);
					}
				}
				else
				{
					errorMessage = string.Format(Language.GetString("InvalidName_InvalidCharacters"), value);
				}
			}
			else
			{
				errorMessage = Language.GetString("InvalidName_InvalidModel");
			}

			// We'll write the error message anyway, since the Validation is allowed to fail silently.
			StudioConsole.WriteLine(errorMessage);
			return new ValidationResult(errorMessage);
		}

		#endregion
	}

	/// <summary>
	/// Ensure that an associated file has the same extension as an original filename.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedMaintainFileExtensionAttribute : ValidationAttributeAndName, IEvdaRenValidationAttribute
	{
		#region Properties

		public string LocaliseErrorMessage { get; set; }
		public string DontShowWarningPreference { get; set; }

		#endregion

		#region Methods

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			string value = _value as string;
			ModelBase ownerModel = _context.ObjectInstance as ModelBase;

			string errorMessage;

			if (ownerModel != null)
			{
				// A non-null owner that is not an extension file model leaves parent null, and
				// reading parent.filename then throws.
				GMExtensionFile_Model parent = ownerModel as GMExtensionFile_Model;

				// It is possible for the extension filename to not be set at all if using the old PX format extension,
				// since it was not compulsory to actually run the converter & we don't want to start alerting users now.
				if (string.IsNullOrEmpty(parent.filename))
				{
					return ValidationResult.Success;
				}

				string ext = FileAPIPath.GetExtension(parent.filename);
				string altExt = FileAPIPath.GetExtension(value);

				// Extensions are compared case-insensitively, so ".DLL" matches ".dll". Two names
				// with no extension compare equal and pass.
				if(string.Compare(ext, altExt, ignoreCase:true) == 0)
				{
					return ValidationResult.Success;
				}
				else
				{
					// The message takes the original extension as {0} and the new one as {1}.
					errorMessage = string.Format(Language.GetString(LocaliseErrorMessage), ext, altExt);
				}
			}
			else
			{
				errorMessage = Language.GetString("InvalidName_InvalidModel");
			}

			// We'll write the error message anyway, since the Validation is allowed to fail silently.
			StudioConsole.WriteLine(errorMessage);
			return new ValidationResult(errorMessage);
		}

		#endregion
	}

	/// <summary>
	/// Ensure that this extension constant's name is unique amongst all resources, as well as being a valid variable name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class LocalisedUniqueExtensionConstantAttribute : ValidationAttributeAndName, IEvdaRenValidationAttribute
    {
        #region Properties
        public string LocaliseErrorMessage { get; set; }
        public string DontShowWarningPreference { get; set; }
        #endregion
        #region Methods

		public override string FormatErrorMessage(string _name)
		{
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return string.Format(ErrorMessage, _name);
		}

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			string value = _value as string;
			ModelBase ownerModel = _context.ObjectInstance as ModelBase;

			string errorMessage;

			if (ownerModel != null)
			{
				if (IsValidVariableName(value))
				{
					// Constant names are checked through the owner's controller with the
					// constant-specific uniqueness rule.
					if (ResourceHelper.ValidateConstantNameIsUnique(value, ownerModel.controller as ControllerBase))
					{
						if (IsValueKeyword(value))
						{
							errorMessage = string.Format(Language.GetString("InvalidName_KeywordReserved"), value);
						}
						else
						{
							return ValidationResult.Success;
						}
					}
					else
					{
						errorMessage = string.Format(Language.GetString("InvalidName_NameInUse"), value);
					}
				}
				else
				{
					errorMessage = string.Format(Language.GetString("InvalidName_InvalidCharacters"), value);
				}
			}
			else
			{
				errorMessage = Language.GetString("InvalidName_InvalidModel");
			}

			// We'll write the error message anyway, since the Validation is allowed to fail silently.
			StudioConsole.WriteLine(errorMessage);
			return new ValidationResult(errorMessage);
		}

		#endregion
	}

	/// <summary>
	/// This requires access to multiple different things (a handle to the controller, maybe even the list of resources to check against, etc)
	/// So we just do all validation in one unified place.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedUniqueExtFilenameAttribute : ValidationAttributeAndName
	{
		public string LocaliseErrorMessage { get; set; }

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			string mValue = _value as string;
			ModelBase ownerModel = _context.ObjectInstance as ModelBase;

			string errorMessage = null;

			if (ownerModel != null)
			{
				// Only extensions that contain this file are searched, so the same filename under
				// another extension does not clash.
				foreach (GMExtension_Controller ext in ResourceManager.RetrieveResourceListByType<GMExtension_Controller>(null))
				{
					if (ext.files.Contains(ownerModel.controller as GMExtensionFile_Controller))
					{
						// Filenames match ignoring case. A file whose filename is null makes
						// Equals throw.
						GMExtensionFile_Controller file = ext.files.Find(fc => fc.filename.Equals(mValue, StringComparison.OrdinalIgnoreCase));
						// The match being this file itself is not a clash, so renaming a file to
						// its own current name passes.
						if (file != null && file != ownerModel.controller)
						{
							errorMessage = Language.GetString("InvalidName_NameInUse");
							break;
						}
					}
				}

				if (errorMessage == null)
					return ValidationResult.Success;
			}
			else
			{
				errorMessage = Language.GetString("InvalidName_InvalidModel");
			}
			

			// We'll write the error message anyway, since the Validation is allowed to fail silently.
			StudioConsole.WriteLine(errorMessage);
			return new ValidationResult(errorMessage);
		}
	}


	/// <summary>
	/// Validation class that works with a handle to the model owner.
	/// This can be inherited to allow for easy set up.
	/// </summary>
	public abstract class LocalisedOwnerModelCheckAttribute : ValidationAttribute, IEvdaRenValidationAttribute
	{
		#region Interface Implementation

		public string LocaliseErrorMessage { get; set; }

		public string DontShowWarningPreference { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Override function that checks for model validity
		/// </summary>
		/// <param name="_model">Model to check</param>
		/// <param name="_modelName">String to store the model name in</param>
		/// <returns>Whether or not the validation check succeeds</returns>
		protected abstract bool CheckModel(object _model, out string _modelName);

		public override string FormatErrorMessage(string _name)
		{
			if (LocaliseErrorMessage != "")
			{
				ErrorMessage = Language.GetString(LocaliseErrorMessage);
			}
			return string.Format(ErrorMessage, _name);
		}

		protected override ValidationResult IsValid(object _value, ValidationContext _context)
		{
			// Derived checks supply the name inserted into the message. On failure it is the name
			// of the frozen object or layer.
			if (!CheckModel(_context.ObjectInstance, out string modelName))
			{
				return new ValidationResult(FormatErrorMessage(modelName));
			}

			return ValidationResult.Success;
		}

		#endregion

		#region Constructors

		public LocalisedOwnerModelCheckAttribute() : base() { }

		#endregion

	}

	/// <summary>
	/// Check that the owner room layer isn't frozen, as used by the layer model opacity attribute
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedRoomLayerFrozenCheckAttribute : LocalisedOwnerModelCheckAttribute
	{
		protected override bool CheckModel(object _model, out string _modelName)
		{
			var layer = _model as GMRLayer_Model;

			// A null or non-layer owner fails with an empty name in the message.
			_modelName = layer?.name ?? "";

			return layer != null && !layer.hierarchyFrozen;
		}
	}

	/// <summary>
	/// Check that the item owner room layer isn't frozen, as used by the various item inputs
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedRoomItemOwnerLayerFrozenCheckAttribute : LocalisedOwnerModelCheckAttribute
	{
		protected override bool CheckModel(object _model, out string _modelName)
		{
			var item = _model as GMRItem_Model;

			if (item != null)
			{
				// Only a frozen owning layer fails the check. A missing item or missing layer
				// passes.
				var layer = item.OwnerLayer();
				if (layer != null && layer.hierarchyFrozen)
				{
					_modelName = layer.name;
					return false;
				}
			}

			_modelName = "";
			return true;
		}
	}

	/// <summary>
	/// Check that the room item itself isn't frozen, as used by the various item inputs
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class LocalisedRoomItemFrozenCheckAttribute : LocalisedOwnerModelCheckAttribute
	{
		protected override bool CheckModel(object _model, out string _modelName)
		{
			var item = _model as GMRItem_Model;

			_modelName = item?.name ?? "";

			return item != null && !item.frozen;
		}
	}
}
