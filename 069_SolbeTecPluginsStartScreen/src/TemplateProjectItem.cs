/*
 * Defines the shape of the template-list JSON response and wraps each template's attributes in an
 * item the start screen can use. Each item works out cache paths only for the script variants that
 * have a download URL, and starts fetching its thumbnail as soon as it is built. The item tracks a
 * per-variant local-file flag, which the template manager sets after scanning the cache folder.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;

namespace SolbeTec.Plugins.StartScreen;

#nullable enable
/// <summary>
/// Top level of the response: an array under data, where each element carries its template fields
/// in attributes.
/// </summary>
internal class TemplateProjectsJSON
{
    public TemplateProjectItemJSON[]? data { get; set; }
}

internal class TemplateProjectItemJSON
{
    public string? id { get; set; }
    public string? type { get; set; }

    public TemplateProjectData? attributes { get; set; }
}

/// <summary>
/// The property names match the lower-case JSON keys, so JsonConvert binds them without any mapping
/// attributes.
/// </summary>
internal class TemplateProjectData
{
    public string? thumbnail_title { get; set; }

    public string? gml_code_download_url { get; set; }
    
    public string? info_title { get; set; }

    public string? info_description { get; set; }
    
    public string? thumbnail_image_url { get; set; }
    
    public string? info_image_url { get; set; }
    
    public int position { get; set; }
    
    public string? project_type { get; set; }

    public string? gml_visual_download_url { get; set; }
}

internal class TemplateProjectItem : ITemplateProject
{
    private TemplateProjectData    m_data;
    private string? m_pkgCachePathGML;
    private string? m_pkgCachePathDND;
    private bool                   m_bHasLocalFileGML;
    private bool                   m_bHasLocalFileDND;

    /// <summary>
    /// ProjectTypes lists only the variants that have a URL, GML first and then DnD. A template
    /// with neither URL gets an empty list and no cache paths.
    /// </summary>
    public TemplateProjectItem(TemplateProjectData _data)
    {
        m_data                 = _data;
        ProjectTypes           = new();
        if (!string.IsNullOrEmpty(m_data.gml_code_download_url))
        {
            m_pkgCachePathGML  = SSDownloadCache.UrlToCacheFile(m_data.gml_code_download_url, "TemplateFiles", null);
            ProjectTypes.Add(eProjectScriptType.GML);
        }
        if (!string.IsNullOrEmpty(m_data.gml_visual_download_url))
        {
            m_pkgCachePathDND  = SSDownloadCache.UrlToCacheFile(m_data.gml_visual_download_url, "TemplateFiles", null);
            ProjectTypes.Add(eProjectScriptType.DnD);
        }
        TemplateType           = NewProjectPanel.TemplateTypeFromString(m_data.project_type);

        // The icon download starts here, so IconFilePath stays null until that asynchronous fetch
        // succeeds.
        CacheIcon();
    }

    public void CacheIcon()
    {
        // Download and cache icon file
        SSDownloadCache.GetImageFile(m_data.thumbnail_image_url, "TemplateImages", (_filename) =>
        {
            if (_filename != null)
            {
                IconFilePath = _filename;
            }
        });
    }

    public string DescriptionUnicode
    {
        get { return m_data.info_description; }
    }

    public string DisplayName
    {
        get { return m_data.info_title; }
    }

    public bool HasLocalFile
    {
        get { return m_bHasLocalFileDND || m_bHasLocalFileGML; }
    }

    /// <summary>
    /// Any type other than GML reads the DnD flag.
    /// </summary>
    public bool GetHasLocalFile(eProjectScriptType _scriptType)
    {
        return _scriptType == eProjectScriptType.GML ? m_bHasLocalFileGML : m_bHasLocalFileDND;
    }

    /// <summary>
    /// Returns whether the combined HasLocalFile value changed. For example, if DnD is true and GML
    /// is set to true, the result stays true and false is returned.
    /// </summary>
    public bool SetHasLocalFile(eProjectScriptType _scriptType, bool _value)
    {
        bool bPreviously = HasLocalFile;
        if (_scriptType == eProjectScriptType.GML)
        {
            m_bHasLocalFileGML = _value;
        }
        else
        {
            m_bHasLocalFileDND = _value;
        }
        return HasLocalFile != bPreviously;
    }

    public string GetDownloadURL(eProjectScriptType _scriptType)
    {
        return _scriptType == eProjectScriptType.GML ? m_data.gml_code_download_url : m_data.gml_visual_download_url;
    }

    public string? IconFilePath { get; private set; }

    public string? ImageFilePath { get; private set; }

    /// <summary>
    /// Uses the GML code URL when there is one, otherwise the visual URL.
    /// </summary>
    public string? Id
    {
        get { return string.IsNullOrEmpty(m_data.gml_code_download_url) ? m_data.gml_visual_download_url : m_data.gml_code_download_url; }
    }

    public int Position
    {
        get { return m_data.position; }
    }

    public eTemplateType TemplateType { get; set; }
    
    public List<eProjectScriptType> ProjectTypes { get; private set; }
    
    public bool BlankProject
    {
        get { return false; }
    }

    /// <summary>
    /// Any type other than DnD returns the GML cache path.
    /// </summary>
    public string? GetLocalFilePath(eProjectScriptType _scriptType)
    {
        return _scriptType == eProjectScriptType.DnD ? m_pkgCachePathDND : m_pkgCachePathGML;
    }

    public string? GetLocalFilename(eProjectScriptType _scriptType)
    {
        string? path = GetLocalFilePath(_scriptType);
        // Returns null when the variant has no cache path, so that variant never matches a listed
        // file name.
        return !string.IsNullOrEmpty(path) ? FileAPIPath.GetFileName(path!) : null;
    }

    /// <summary>
    /// A cached path is returned at once. Otherwise the image is fetched, and the callback may
    /// still receive null if that fetch fails.
    /// </summary>
    public void GetIconFilePath(SSDownloadCache.GetFileResult _result)
    {
        if (IconFilePath != null)
        {
            _result(IconFilePath);
        }
        else
        {
            SSDownloadCache.GetImageFile(m_data.thumbnail_image_url, "TemplateImages", (_filename) =>
            {
                if (_filename != null)
                {
                    IconFilePath = _filename;
                }
                _result(IconFilePath);
            });
        }
    }

    /// <summary>
    /// Works the same way as GetIconFilePath, but for the larger info image.
    /// </summary>
    public void GetImageFilePath(SSDownloadCache.GetFileResult _result)
    {
        if (ImageFilePath != null)
        {
            _result(ImageFilePath);
        }
        else
        {
            SSDownloadCache.GetImageFile(m_data.info_image_url, "TemplateImages", (_filename) =>
            {
                if (_filename != null)
                {
                    ImageFilePath = _filename;
                }
                _result(ImageFilePath);
            });
        }
    }
}
