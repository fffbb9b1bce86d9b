namespace SolbeTec.Core.Utils.Preferences
{
    // Kinds of preference gadgets.
    public enum ePrefType
    {
        /// <summary>
        /// Built-in kinds number from 0 in declaration order, ending with opera_env_radio_group at
        /// 77. Inserting a member shifts every later value, so add new built-in kinds just before
        /// user_start.
        /// </summary>
        boolean,
        slider,
        box,
        text_multiline,
        text_int,
        text_float,
        text_string,
        text_path,
        text_filename,
        text_email,
        text_ip,
        text_password,
        text_id,
        text_hex,
        text_date,
        colour,
        font,
        children,
        Enum,
        button,
        url_button,
        image_path,
        multi_image,
        radio_group,
        combobox_int,
        combobox_string,
        combobox_string_array,
        windowsuapcertificate,
        mac_provisioning,
        html5index,
        html5loading,
        html5advertising,
        runtime_selection,
        runtime_feed_manager,
        redefine_keys,
        ps4_param_sfo,
        ps4_trophy_edit,
        ps4_share_param,
        ps4_voice_recognition,
        ps4_np_titledat,
        ps5_param_json,
        ps5_trophy_edit,
        ps5_share_param,
        ps5_voice_recognition,
        texture_page_gadget,
        last_changed_label,
        guid_gadget,
        guid_gadget_editable,
        spine_licence_gadget,
        audio_device_gadget,
        runtimer_gadget,
        extension_checkbox,
        dpi_override,
        text_path_with_check,
        weblink,
        label,
        text_filtered,
        steam_id,
        addon_extension,
        amazon_options_sync,
        switch_authoring_editor,
        switch_patch_maker,
        amazon_preferences_sync,
        android_build_tools_version,
        eventlabel_format_gadget,
        manual_language_gadget,
        text_file_copy,
        xbox_service_config,
        multilayer_icon_generator_android,
        podfile,
        podfile_lock,
        text_multiline_loc,
        text_multiline_standalone,
        sso_login,
        sso_update_user_data,
        sso_id_name_dropdown_list,
        sso_groupName,
        opera_env_radio_group,

        /// <summary>
        /// Kinds from 1000 upward lie outside the built-in range, leaving room below for built-in
        /// kinds to be added.
        /// </summary>
        user_start = 1000,

        /// <summary>A flag added to a kind: a change of the preference takes effect when the IDE restarts.</summary>
        RestartRequired = 0x10000,
    }
}
