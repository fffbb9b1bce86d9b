namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Ids of the inspector title paths that the extension constant/option editors order their
	/// properties by (the members they name, in that order).
	/// </summary>
	public enum LibMessageID
	{
		Inspector_TitlePath_Objects_GMExtensionConstant,
		Inspector_TitlePath_Objects_GMExtensionConstant_Properties_constantName,
		Inspector_TitlePath_Objects_GMExtensionConstant_Properties_value,
		Inspector_TitlePath_Objects_GMExtensionConstant_Properties_hidden,
		Inspector_TitlePath_Objects_GMExtensionOption,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_extensionId,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_name,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_displayName,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_description,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_type,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_default_value,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_parameters,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_output_dir,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_copyToTargets,
		Inspector_TitlePath_Objects_GMExtensionOption_Properties_value,
	}
}
