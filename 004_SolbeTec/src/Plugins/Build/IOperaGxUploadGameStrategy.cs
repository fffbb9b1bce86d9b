/*
 * Uploads a package of the chosen type and returns success; ContentFactory supplies the HTTP
 * content, and contentStreamReadingStatus tells whether the content stream was read fully,
 * interrupted or never started.
 */
using SolbeTec;
using SolbeTec.GUI;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using System.Net.Http;
using SolbeTec.Resources;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.Build
{
    interface IOperaGxUploadGameStrategy
    {
        IOperaGxContentFactory ContentFactory { get; set; }
        ContentStreamReadingStatus contentStreamReadingStatus { get; }
        bool Upload(Preferences.OperaGXPackageChoice _packageType);
    }
}
