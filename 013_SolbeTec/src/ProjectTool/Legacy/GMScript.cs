/*
 * Loads script text, timelines and triggers, either from a text file or from a binary stream whose
 * first integer selects the layout. Scripts accept two stream versions, timelines keep only steps
 * that have actions, and triggers read their fields only for version 800.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectTool.Legacy
{
    public class GMScript : GMResource
    {
        public string Script { get; set; }
        public string SourceFileName { get; set; }

        public GMScript(GMAssets _a, String _gmlName)
        {
            SourceFileName = _gmlName;
            // Reads the whole file at the given path, and SourceFileName keeps that path.
            Script = File.ReadAllText(_gmlName);
        }

        public GMScript(GMAssets _a, Stream _s)
        {
            var version = StreamHelper.ReadInteger(_s);
            // For version 400, the inflated array goes to GMAssets.Decrypt, and the string is then
            // read from the start of that same array. Any version other than 400 or 800 leaves
            // Script null.
            if (version == 400)
            {
                var buf = StreamHelper.ReadCompressedStream(_s);
                GMAssets.Decrypt(12345, buf, 0L);
                var ms = new MemoryStream(buf);
                Script = StreamHelper.ReadString(ms);
            }
            else if (version == 800)
            {
                Script = StreamHelper.ReadString(_s);
            }
        }
    }

    public class GMTimeLine : GMResource
    {
        public IList<SubTypeAndEvent> Entries { get; private set; }

        public GMTimeLine(GMAssets _a, Stream _stream)
        {
            var version = StreamHelper.ReadInteger(_stream);
            var count = StreamHelper.ReadInteger(_stream);
            Entries = new List<SubTypeAndEvent>();
            for (var i = 0; i < count; i++) {
                var step = StreamHelper.ReadInteger(_stream);
                var evnt = new GMEvent(_a, _stream);

                // Every event is read even when empty, so the stream stays aligned, but only
                // events with actions are kept: for 3 steps with one empty event, Entries holds 2.
                if (evnt.Actions.Count > 0)
                {
                    Entries.Add(new SubTypeAndEvent(step, evnt));
                }
            }
        }
    }

    public class GMTrigger
    {
        public string Name { get; private set; }

        public string Condition { get; private set; }

        public string ConstName { get; private set; }

        public int Moment { get; private set; }

        public GMTrigger(GMAssets _a, Stream _s) {
            /* have a version variable in case of breaking changes */
            var ver = StreamHelper.ReadInteger(_s);
            // Only version 800 carries fields; for any other version only the version integer is
            // consumed, and the properties keep their defaults.
            var moment = ver == 800;

            if (moment)
            {
                Name = StreamHelper.ReadString(_s);
                Condition = StreamHelper.ReadString(_s);
                Moment = StreamHelper.ReadInteger(_s);
                ConstName = StreamHelper.ReadString(_s);
            }
        }
    }
}
