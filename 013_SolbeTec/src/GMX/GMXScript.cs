using System;
using System.Collections.Generic;
using System.Xml;
using SolbeTec.MVCFormat;
using SolbeTec.MVC;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;

namespace SolbeTec.GMX
{
    /// <summary>
    /// A script of an older project (read by GMXFile, like
    /// the other GMX resources): its file is GML, not XML. The text goes through the older-language
    /// reparse and is written as the script's code.
    /// </summary>
    class GMXScript : GMXResource
    {
        internal override string GetResFileExt()
        {
            return ".gml";
        }

        internal override bool ReadFromFile(string _text, string _respath, GMXFile _gmx)
        {
            var script = IDE.ModelManager.CreateObject<GMScript_Model>("GMScript");
            script.name = ValidateResourceName(Name);
            ResourceManager.ResourceImported(script, ResourceTreePath, ResourceIndex);

            string code = GMXFile.GML1XReparse(_text ?? string.Empty, script.name, false, true);
            string path = ResourceManager.GetScriptPath(script.id);
            FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(path)).wait();
            FileSystem.WriteText(path, code, null, null, eFileMode.Create).wait();
            return true;
        }
    }

    /// <summary>
    /// A shader of an older project (read by GMXFile): one
    /// file holding the vertex and the fragment shader. How the two are marked apart in that file
    /// is nowhere in the code base, so the text is kept whole as the vertex shader and the fragment
    /// shader starts empty.
    /// </summary>
    class GMXShader : GMXResource
    {
        internal string ShaderType { get; set; }

        internal override string GetResFileExt()
        {
            return ".shader";
        }

        internal override bool ReadFromFile(string _text, string _respath, GMXFile _gmx)
        {
            var shader = IDE.ModelManager.CreateObject<GMShader_Model>("GMShader");
            shader.name = ValidateResourceName(Name);
            shader.type = Enum.TryParse(ShaderType, true, out eShaderType type) ? type : eShaderType.GLSLES;
            ResourceManager.ResourceImported(shader, ResourceTreePath, ResourceIndex);

            string vertexPath = ResourceManager.GetVertexPath(shader.id);
            FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(vertexPath)).wait();
            FileSystem.WriteText(vertexPath, _text ?? string.Empty, null, null, eFileMode.Create).wait();
            FileSystem.WriteText(ResourceManager.GetFragmentPath(shader.id), string.Empty, null, null, eFileMode.Create).wait();
            return true;
        }
    }

    /// <summary>
    /// A sound of an older project (read by GMXFile): the
    /// settings of its .sound.gmx and the audio file it names, copied beside the new sound. The
    /// audio group is kept by its index until the groups are patched in.
    /// </summary>
    class GMXSound : GMXResource
    {
        internal static Dictionary<GMSound_Controller, int> SoundGroupIndexLookup = new Dictionary<GMSound_Controller, int>();

        internal static void Reset()
        {
            SoundGroupIndexLookup = new Dictionary<GMSound_Controller, int>();
            GMXFile.PatchData.AudioGroupLookup.Clear();
        }

        internal override string GetResFileExt()
        {
            return ".sound.gmx";
        }

        internal override void ReadFromXml(XmlDocument _doc, GMXFile _gmx)
        {
            var sound = IDE.ModelManager.CreateObject<GMSound_Model>("GMSound");
            sound.name = ValidateResourceName(Name);
            string data = null;
            int group = 0;
            bool compressed = false, streamed = false, uncompressOnLoad = false;
            foreach (XmlNode n in _doc.SelectNodes("/sound/*"))
            {
                switch (n.Name)
                {
                    case "data": data = n.InnerText; break;
                    case "volume": sound.volume = Convert.ToSingle(n.SelectSingleNode("volume")?.InnerText ?? n.InnerText, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "preload": sound.preload = GMXHelper.GetBoolean(n.InnerText); break;
                    case "bitRates": sound.bitRate = Convert.ToInt32(n.SelectSingleNode("bitRate")?.InnerText ?? "192"); break;
                    case "sampleRates": sound.sampleRate = Convert.ToInt32(n.SelectSingleNode("sampleRate")?.InnerText ?? "44100"); break;
                    case "types": sound.type = (eGMSoundType)Convert.ToInt32(n.SelectSingleNode("type")?.InnerText ?? "0"); break;
                    case "bitDepths": sound.bitDepth = (n.SelectSingleNode("bitDepth")?.InnerText == "8") ? eGMSoundBitDepth._8 : eGMSoundBitDepth._16bit; break;
                    case "compressed": compressed = GMXHelper.GetBoolean(n.InnerText); break;
                    case "streamed": streamed = GMXHelper.GetBoolean(n.InnerText); break;
                    case "uncompressOnLoad": uncompressOnLoad = GMXHelper.GetBoolean(n.InnerText); break;
                    case "audioGroup": group = Convert.ToInt32(n.InnerText); break;
                }
            }
            sound.kind = streamed ? eGMSoundCompression.Streaming
                : uncompressOnLoad ? eGMSoundCompression.DecompressOnLoad
                : compressed ? eGMSoundCompression.Compressed : eGMSoundCompression.Decompressed;
            ResourceManager.ResourceImported(sound, ResourceTreePath, ResourceIndex);
            if (SoundGroupIndexLookup != null)
                SoundGroupIndexLookup[sound.controller] = group;

            if (!string.IsNullOrEmpty(data))
            {
                string source = FileAPIPath.Combine(_gmx.m_GMXPath, GmxFilePath, "audio", data);
                string dest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ResourceManager.GetSoundPath(sound.id)), data);
                FileSystem.CreateDirectory(FileAPIPath.GetDirectoryName(dest)).wait();
                FileSystem.CopyFile(source, dest).wait();
            }
        }
    }

    /// <summary>
    /// An audio group of an older project (read by GMXFile):
    /// the first is the project's default group, the others are added to the main options.
    /// </summary>
    class GMXAudioGroup : GMXResource
    {
        readonly int m_index;

        internal GMAudioGroup_Controller MvcAudioGroup { get; private set; }

        public GMXAudioGroup() { }

        internal GMXAudioGroup(int _index)
        {
            m_index = _index;
        }

        internal void ReadFromXmlNode(XmlNode _node)
        {
            Name = _node.SelectSingleNode("name")?.InnerText ?? _node.InnerText;
            GMMainOptions_Controller main = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>().Count > 0
                ? ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>()[0] : null;
            List<GMAudioGroup_Model> groups = main != null ? ResourceManager.RetrieveResource(main.id) is GMMainOptions_Model m ? m.audio_options?.audioGroups : null : null;
            if (groups == null)
                return;
            GMAudioGroup_Model group;
            if (m_index == 0 && groups.Count > 0)
            {
                group = groups[0];
            }
            else
            {
                group = IDE.ModelManager.CreateObject<GMAudioGroup_Model>("GMAudioGroup");
                group.groupName = Name;
                groups.Add(group);
            }
            MvcAudioGroup = group.controller;
        }
    }
}
