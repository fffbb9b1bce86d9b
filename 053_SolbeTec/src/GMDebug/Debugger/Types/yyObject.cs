using System;
using System.Collections.Generic;
using SolbeTec.GMDebug.Loading;

namespace SolbeTec.GMDebug.Debugger.Types
{
	class yyObject
	{
		public int ID { get; set; }
		public uint Flags { get; set; }
		public int SpriteIndex { get; set; }
		public int MaskIndex { get; set; }
		public int Depth { get; set; }
		public int Parent { get; set; }
		public string Name { get; set; }
		public List<yyEvent>[] Events { get; set; }
		/// <summary>The prefab library the object comes from; null for the user's project.</summary>
		public Resources.GMProject PrefabProject { get; set; }

		/// <summary>
		/// Returns null for an out-of-range event index or when no sub event matches. Events must
		/// be non-null.
		/// </summary>
		public yyEvent FindEvent(Int32 _eventIndex, Int32 _subEvent, string _collisionObjName)
		{
			if (_eventIndex < 0 || _eventIndex >= Events.Length)
				return null;

			List<yyEvent> events = Events[_eventIndex];
			// For collisions the _subEvent argument is ignored and replaced by the index of the
			// named object.
			if (_eventIndex == 4) //collision event - sub event is based off the obj_index that we are colliding with
			{
				_subEvent = GameLayout.Instance.GetObjectIndex(_collisionObjName);
			}

			foreach (yyEvent e in events)
			{
				if (e.SubEvent == _subEvent)
				{
					return e;
				}
			}

			return null;
		}
	}
}
