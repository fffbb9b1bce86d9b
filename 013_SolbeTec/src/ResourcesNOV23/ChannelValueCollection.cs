/*
 * Maps integer channel numbers to keyframe data values of type T. Construction can start empty,
 * hold a single channel, or copy another collection's entries. Clone deep-copies every value.
 * Merge folds another collection in by cloning its values over matching channels and adding
 * channels this one lacks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.Serialization;
using GMSCLibrary;

namespace SolbeTec.ResourcesNOV23
{
    [GMSCStepThrough]
    [DataContract]
    public class ChannelValueCollection<T> : ResourceDictionary<int, T> where T : IKeyframeData
    {
        #region Constructor

        public ChannelValueCollection()
        {
        }

        public ChannelValueCollection(int size) : base(size)
        {
        }

        public ChannelValueCollection(int channel, T item)
        {
            this[channel] = item;
        }


        /// <summary>
        /// Copies entries by reference, so both collections share the same value objects; a null
        /// source leaves this collection empty.
        /// </summary>
        public ChannelValueCollection(ChannelValueCollection<T> _channels)
        {
            if(_channels == null)
            {
                return;
            }

            foreach(KeyValuePair<int, T> kvp in _channels)
            {
                this[kvp.Key] = kvp.Value;
            }
        }
        #endregion


        public ChannelValueCollection<T> Clone()
        {
            ChannelValueCollection<T> duplicate = new ChannelValueCollection<T>();
            foreach(KeyValuePair<int, T> kvp in this)
            {
                duplicate[kvp.Key] = (T)(kvp.Value.Clone());
            }

            return duplicate;
        }


        /// <summary>
        /// Example: this {1:A, 2:B} merged with other {2:C, 3:D} gives {1:A, 2:clone of C, 3:clone
        /// of D}. Channels found only here are kept, and a null other leaves the collection
        /// unchanged.
        /// </summary>
        public void Merge(ChannelValueCollection<T> other)
        {
            if(other == null)
            {
                // when would you ever want to merge when other is null.!!!
                Debugger.Break();
                return;
            }

            // Iterates a snapshot taken before any write, so replacing entries in this dictionary
            // does not change the sequence being enumerated.
            foreach (KeyValuePair<int, T> kvp in this.ToArray())
            {
                if (other.TryGetValue(kvp.Key, out T value))
                {
                    this[kvp.Key] = (T)value.Clone();
                }
            }
            foreach (KeyValuePair<int, T> kvp in other)
            {
                if (!ContainsKey(kvp.Key))
                {
                    this[kvp.Key] = (T)kvp.Value.Clone();
                }
            }
        }
    }
}
