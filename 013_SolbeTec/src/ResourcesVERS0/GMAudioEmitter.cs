/*
 * Audio emitter resource that serialises the list of sounds it links to and can own an engine
 * emitter. The engine side is created lazily: Init picks the backend type through YYALStubSwitch,
 * creates an emitter and records its handle. Init runs either from the bool constructor or from
 * the first LinkToBus call, and isInit keeps it from running twice. The finalizer frees the handle
 * only when a backend was created. SetImpl installs the engine's emitter functions and turns the
 * stubs off.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SolbeTec.Resources.FastSerialisation;

using Newtonsoft.Json;

using SolbeTec.Resources.YYAL.Enums;
using SolbeTec.Resources.YYAL.Data;
using SolbeTec.Resources.YYAL;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMAudioEmitter : ResourceBase
    {
        /// <summary>
        /// Per-instance backend; it stays null until Init runs.
        /// </summary>
        private YYAL.Interfaces.IAudioEmitter Backend;
        /// <summary>
        /// Set by Init; LinkToBus checks it so the engine emitter is created at most once per
        /// instance.
        /// </summary>
        private                  bool                             isInit;

        [DataMember]
        [JsonConverter(typeof(ResourceLinkListConverter<GMSound>))]
        [GMSCLibrary23.GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
        public List<GMSound> sounds
        {
            get
            {
                return GetValue(mSounds, "sounds");
            }
            set
            {
                SetValueAndThrowChange(value, ref mSounds, "sounds");
            }
        }

        public int Handle { get; private set; }

        public override
        string
        GetPath
        (string _name = null)
        {
            // Example: name "emA" gives "emA.yy"; with neither _name nor name set the result is
            // just ".yy".
            return (_name ?? name ?? String.Empty) + ".yy";
        }

        public override
        string
        GetDirectory
        (string _name = null)
        {
            // Example: "emA" gives "emA" combined under the "audioemitters" directory.
            return FileIO.PathCombine("audioemitters", _name ?? name ?? String.Empty);
        }

        private List<GMSound> mSounds = new List<GMSound>();

        public GMAudioEmitter()
        {
        }

        public GMAudioEmitter(bool _init)
        {
            if (_init)
                Init();
        }

        private
        void
        Init
        ()
        {
            Type emitterType = YYALStubSwitch.GetType(typeof(YYAL.Interfaces.IAudioEmitter));
            Backend = (YYAL.Interfaces.IAudioEmitter)Activator.CreateInstance(emitterType);

            Handle = Backend.CreateEmitter();
            isInit = true;
        }

        ~GMAudioEmitter()
        {
            Backend?.FreeEmitter(Handle);
        }

        public void
        LinkToBus
        (AudioBus bus)
        {
            if (!isInit)
                Init();

            // A null bus throws here, possibly after Init has already created the engine emitter.
            Backend.SetBus(Handle, bus.Handle);
        }

        /// <summary>
        /// The audio engine's emitter functions: the emitters made from now on are the engine's (the stubs are off).
        /// </summary>
        public static void SetImpl(Func<int> _create, Action<int> _free, Action<int, double, double, double> _setPosition,
            Action<int, double, double, double> _setFalloff, Action<int, double> _setGain, Action<int, double> _setPitch,
            Action<int, int> _setBus)
        {
            (ImplAudioEmitter.Create, ImplAudioEmitter.Free, ImplAudioEmitter.SetPosition, ImplAudioEmitter.SetFalloff) = (_create, _free, _setPosition, _setFalloff);
            (ImplAudioEmitter.SetGain, ImplAudioEmitter.SetPitch, ImplAudioEmitter.SetBusFn) = (_setGain, _setPitch, _setBus);
            // Both SetImpl methods flip this same switch, after their functions are stored.
            YYALStubSwitch.UseStubs = false;
        }
    }
}
