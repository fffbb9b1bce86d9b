using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.GMDebug.Debugger.Types
{
	/// <summary>
	/// Source text plus a table linking character offsets in Text to VM addresses.
	/// </summary>
	class CodeDebugInfo
	{
		public string Text { get; set; }
		public List<Loading.VMDebugInfo> VMAddress { get; set; }
		public List<yyLine> Lines { get; set; }
		public bool LineVMAddressesCalculated { get; set; }
		public int CodeIndex;

		private string GetLineText(yyLine _line)
		{
			// Valid only for lines produced by GenerateLines on the current Text.
			return Text.Substring(_line.offset, _line.LineLength);
		}
			
		/// <summary>
		/// Each of \n, \r, \r\n and \n\r counts as one break, and lengths exclude the break. For
		/// example, "a\r\nb" gives (0,1) and (3,1). A trailing break adds no empty last line, and
		/// empty text gives no lines.
		/// </summary>
		public void GenerateLines()
		{
			Lines = new List<yyLine>();

			string input = Text;
			int inlength = input.Length;
			int linestart = 0;
			int eolpos = -1;
			int pos = 0;
	        while (pos < inlength)
		    {
			    char c = input[pos];

				/* Deal with the 3 types of line ending */

				if (c == '\n')
				{
					eolpos = pos++;
					if (pos<inlength && input[pos] == '\r') //Legacy
					{
						pos++;
					}
				}
				else if (c == '\r') //Mac OS or legacy
				{
					eolpos = pos++;
					if (pos<inlength && input[pos] == '\n') //legacy
					{
						pos++;
					}
				}

				if (eolpos >= 0) //found line
				{
					int linelength = 0;
					if (linestart != eolpos) 
                    {
						linelength = eolpos - linestart;
                    }

					Lines.Add(new yyLine(linestart, linelength));
					linestart = pos;
					eolpos = -1;
					continue;
				}
		
				/* Not a line - but just characters, accept */
				++pos;
			}

			if (pos != linestart && pos <= inlength) //last bit of ready
			{
                int linelength = pos - linestart;
				Lines.Add(new yyLine(linestart, linelength));
			}
		}
		
		/// <summary>
		/// VMAddress gets the address of the last table entry whose ScriptIndex lies in [offset,
		/// offset+length]. VMMinAddress gets the first. Both stay UInt32.MaxValue when no entry
		/// falls on the line.
		/// </summary>
		public void GenerateLineToVMLocations()
		{
			LineVMAddressesCalculated = true;
			foreach(yyLine l in Lines)
			{
				uint lowestAddress = UInt32.MaxValue;
				uint highestAddrss = UInt32.MaxValue;
				
				int len = l.LineLength;
				foreach(Loading.VMDebugInfo v in VMAddress)
				{
                    if (v.ScriptIndex >= l.offset && 
						v.ScriptIndex <= (l.offset + len) )
					{	
						// MaxValue marks "not yet set", so only the first match is kept here.
						if (highestAddrss == UInt32.MaxValue) //set holder on lowest 'line'
						    highestAddrss = v.VMAddress;
                        lowestAddress = v.VMAddress; //want last addy		
					}
				}
				l.VMAddress = lowestAddress;
                l.VMMinAddress = highestAddrss;
            }
		}

		/* main method to find the correct debug line number given an address */
		public int GetDebugLineNumber(uint _address)
		{
			// The scan assumes VMAddress is sorted ascending. It takes an exact match, otherwise
			// the entry before the first larger address. An address below every entry maps to the
			// first one, and one above all entries counts as not found.
			uint cPC = _address;
			int line = -1;

			Loading.VMDebugInfo debugInfo = new Loading.VMDebugInfo();
			bool found = false;
			for (int i=0; i<VMAddress.Count; ++i)
			{
				if (VMAddress[i].VMAddress == cPC)
				{
					debugInfo = VMAddress[i];
					found = true;
					break;
				}
				else if (VMAddress[i].VMAddress > cPC)
				{
					debugInfo = i>0?VMAddress[i-1]:VMAddress[0];
					found = true;
					break;
				}
			}

			if (found)
			{
				// This gives the zero-based index of the last line starting at or before
				// ScriptIndex. For line offsets 0 and 3 and ScriptIndex 4, it gives 1.
				foreach (yyLine l in Lines)
				{
					if (l.offset > debugInfo.ScriptIndex)
						break;
					line++;
				}
			}
			else  //if we didnt find it (no BC Addresses for the start of this event), count back, if possible... and calulate lines
			{

                //there are some instances where the debug info is block all together...  in this case,
                //we must set the lines to valid ranges....
                if (!LineVMAddressesCalculated)
				{
					GenerateLineToVMLocations();
				}

				// This uses the line after the last line with VM code, clamped to the last line.
				// If no line has code, line stays -1 and 0 is returned.
				for (int i = Lines.Count - 1; i >= 0; i--) //find the end point of the 'real' debug-able script
				{
                    if (Lines[i].VMAddress != UInt32.MaxValue)
					{
                        line = Math.Min(i + 1, Lines.Count - 1); //force a valid debug line (but not past the end of the file)
						break;
					}
				}
            }
			return Math.Max(line, 0);
		}
	}

	/// <summary>
	/// offset and length are in characters of Text. Both addresses are UInt32.MaxValue when no code
	/// maps to the line.
	/// </summary>
	class yyLine
	{
		public int LineLength { get; set; }
		public int offset { get; set; }
		public UInt32 VMAddress { get; set; }
		public UInt32 VMMinAddress { get; set; }

		public yyLine(int _offset, int _length)
		{
			offset = _offset;
			LineLength = _length;
		}

	}
	
    class yyScripts
    {
        public ulong OffsetAddress; // this is the VM code location 
        public ulong VMSize; // the number of VM instruction in this script. 
        public eScriptType Type = eScriptType.Unknown;
		public int ScriptIndex;
		public CodeDebugInfo DebugInfo;
		public string ResourceName;

		//others:
		public int EventId;
		public int SubEventId;
		public int MomentIndex;
		public string InstanceName;
		public string CollisionObjectName;
		public List<string> LocalNames;
		public List<string> ArgumentNames;
		/// <summary>The prefab library the script comes from; null for the user's project.</summary>
		public Resources.GMProject PrefabProject;

		public string m_displayName;
		public string Name { 
			get;
			set;
		}

		public string DisplayName {
			get {
				// An empty display name also falls back to Name.
				if (!string.IsNullOrEmpty(m_displayName))	{
                    return m_displayName;
                }

				return Name;
			}
			set {
				m_displayName=value;
			}
		}

		public ulong BaseAddress { 
			get;
			set;
		}

		public string Text {
			get;
			set;
		}

		public ulong EndAddress => OffsetAddress + VMSize;

		public int GetDebugLineNumber(uint _address)
		{
			if (DebugInfo != null)
			{
				return DebugInfo.GetDebugLineNumber(_address);
			}
			// Without debug info this reports line 0, the same as the first line.
			return 0;
		}

		public bool hasVMCode
		{
			get
			{
				List<Loading.VMDebugInfo> v = DebugInfo?.VMAddress;
                return v != null && v.Count > 0;
			}
		}

		public override string ToString()
		{
			return $"0x{OffsetAddress:x4} {ScriptIndex,8} {Name,8}";
		}

		public yyScripts()
		{
			Name = "unknown";
		}
    }

	public class yyTexture
	{
		public yyTexture() { }

		public yyTexture(int _texId, int _surfId)
		{
			texId = _texId;
			surfId = _surfId;
		}


		public int texId;
		public int surfId;
		public int width;
		public int height;
		public byte[] pTexData;
		/// <summary>
		/// Any negative surfId means a plain texture.
		/// </summary>
		public bool IsSurface
		{
			get
			{
				return surfId >= 0;
			}
		}

		/// <summary>
		/// Without the swap the caller's array is kept as is, with no size check. With the swap,
		/// bytes 0 and 2 of each 4-byte pixel are exchanged into a new array.
		/// </summary>
		unsafe internal void Set(uint _width, uint _height, byte[] _data, bool _bSwapRB)
		{
			width = (int)_width;
			height = (int)_height;

			if (!_bSwapRB)
			{
				pTexData = _data;
				return;
			}

			//Type 1 (and texture)
			int dataLength = _data?.Length ?? 0;
			// The division form avoids overflowing width*height*4. Zero height skips the check and
			// yields an empty array.
			if (_height != 0 && _width > (uint)dataLength / 4u / _height)
				throw new ArgumentException("Texture data is smaller than the given dimensions", nameof(_data));

			// For example, 4x2 is 8 pixels and 32 bytes. The check above keeps this within the
			// source length.
			uint size = _width * _height;
			uint byteLength = size * 4;  //all textures represented uncompressed
			pTexData = new byte[byteLength];
			fixed (byte* pData = _data, pTex = pTexData)
			{
				byte* newTexPtr = pTex;
				byte* existingTexPtr = pData;
				for (int i = 0; i < size; i++)
				{
					*newTexPtr = existingTexPtr[2];
					newTexPtr[1] = existingTexPtr[1];
					newTexPtr[2] = existingTexPtr[0];
					newTexPtr[3] = existingTexPtr[3];
                    newTexPtr += 0x4;
                    existingTexPtr += 0x4;
				}
			}
		}
	}

	class yyTimeline
	{
		public int Index;
		public String Name;
		public List<yyScripts> Scripts;

		public yyTimeline(int _index, int _numSteps)
		{
			Index = _index;
			// This is capacity only; the list stays empty until scripts are added.
			Scripts = new List<yyScripts>(_numSteps);
		}
	}
}
