/*
 * Holds the debugger's local copy of a data structure's entries for display. Structures of up to
 * 50 entries keep a flat array. Larger ones are split into groups of 50, each reached through a
 * pointer variable that names its index range, and AddVariable fills the groups lazily.
 * GetStructVars returns either the top-level list (flat entries or group pointers) or one group's
 * entries, and reports whether that group is stale against the debugger's update tick.
 */
using System;


namespace SolbeTec.GMDebug.Debugger.Types
{
    class DSStructure
    {
        public bool IsNullStructure()
        {
            // (Int32)0xffffffff is -1, so a structure built with that size counts as null.
            return structSize < 0;
        }

        class Group
        {
            public Variable[] GroupVars;
            public int TimeStamp = -1;

            public Group(Int32 _size)
            {
                GroupVars = new Variable[_size];
            }
        };

        private Variable[] Variables; // DSStructureVariable
        private Variable[] GroupPointers;
        private Group[] Groups;
        public int structSize;
        public eDSType Type;
        public int TimeStamp = -1;
        public const Int32 GROUP_SIZE = 50;

        public static readonly string[] DSNames = { "ds_list", "ds_map", "ds_stack", "ds_queue", "ds_priority", "ds_grid" };

        public DSStructure(Int32 _dsIndex, eDSType _type, UInt32 _size)
        {
            Type = _type;
            structSize = (Int32)_size;

            // A size of zero or less allocates neither the flat array nor the groups.
            if (structSize > 0)
            {
                if (_size <= GROUP_SIZE)
                {
                    Variables = new Variable[_size]; //DSStructureVariable
                }
                else
                {
                    // This is ceiling division: a size of 120 gives (119 / 50) + 1 = 3 groups.
                    int numGroups = ((structSize - 1) / GROUP_SIZE) + 1;
                    GroupPointers = new Variable[numGroups];
                    Groups = new Group[numGroups];

                    for (int j = 0; j < numGroups; ++j)
                    {
                        int startIndex = j * GROUP_SIZE;
                        // The last group is clamped to the final index, so a size of 120 labels
                        // the groups [0-49], [50-99] and [100-119].
                        int endIndex = Math.Min((startIndex + GROUP_SIZE) - 1, structSize - 1);
                        Variable menuGroupVar = new Variable(string.Format("[{0}-{1}]", startIndex, endIndex));
                        menuGroupVar.stringvalue = null;
                        menuGroupVar.type = eVariableKind.DSGroupNode;
                        // The pointer carries the structure index, type and group number so that
                        // GetStructVars can find the group again.
                        menuGroupVar.value = _dsIndex;
                        menuGroupVar.arrayID = (uint)_type;
                        menuGroupVar.array2DRowIndex = j;
                        GroupPointers[j] = menuGroupVar;
                    }
                }
            }
        }

        public void AddVariable(Int32 _varindex, Variable _var)
        {
            _var.Name = string.Format("[{0}]", _varindex);
            _var.dsPos = _varindex;

            if (GroupPointers != null)
            {
                // In a structure of size 120, index 119 goes to group 2 at slot 19. That group is
                // created on first write with min(50, 120 - 100) = 20 slots.
                Int32 groupIndex = _varindex / GROUP_SIZE;
                Int32 firstIndex = groupIndex * GROUP_SIZE;

                if (Groups[groupIndex] == null)
                {
                    int groupSize = Math.Min(GROUP_SIZE, structSize - firstIndex);
                    Groups[groupIndex] = new Group(groupSize);
                }

                Int32 groupRelativeIndex = _varindex - firstIndex;
                Groups[groupIndex].GroupVars[groupRelativeIndex] = _var;
                // Stamping the group with the current tick makes GetStructVars report that no
                // update is needed for it this tick.
                Groups[groupIndex].TimeStamp = GMDebugger.UpdateTick;
            }
            else
            {
                Variables[_varindex] = _var;
            }

        }

        public virtual string DisplayValue()
        {
            return (string.Format("[{0} (size={1})]", DSNames[(int)Type], structSize));
        }

        public static string DSNameString(eDSType _dsType)
        {
            return DSNames[(int)_dsType];
        }

        public Variable[] GetStructVars(VarModel _varModel, ref bool bNeedsUpdate)
        {
            Variable var = _varModel.var;

            if (var.type == eVariableKind.DSGroupNode)
            {
                int groupIndex = var.array2DRowIndex;
                if (Groups[groupIndex] != null)
                {
                    // A group whose stamp differs from the current tick is flagged for refetch. A
                    // group that has never been written returns null.
                    bNeedsUpdate = (Groups[groupIndex].TimeStamp != GMDebugger.UpdateTick);

                    return Groups[groupIndex].GroupVars; // DSStructureVariable
                }
                return null;
            }
            else
            {
                if (GroupPointers != null)
                {
                    return GroupPointers; // DSStructureVariable
                }
                else
                {
                    return Variables; // DSStructureVariable
                }
            }
        }//GetStructVars

    } // DSStructure
}
