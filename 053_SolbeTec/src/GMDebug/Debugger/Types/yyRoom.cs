/*
 * yyRoom holds a room name and its creation scripts, and FindScriptByName returns the first script
 * whose Name equals the given string, using ordinal case-sensitive comparison, or null if none
 * does.
 */
using System;
using System.Collections.Generic;
using SolbeTec.GMDebug.Graphics;
using SolbeTec.GMDebug.Loading; //GameLayout
using SolbeTec.GMDebug.Utils;

namespace SolbeTec.GMDebug.Debugger.Types
{
	class yyRoom
	{
		public string Name;
		public List<yyScripts> CreationScripts;

		public yyRoom(String _name)
		{
			Name = _name;
			CreationScripts = new List<yyScripts>();
		}
		public yyScripts FindScriptByName(String _instName)
		{
			foreach (yyScripts s in CreationScripts)
			{
				if (s.Name.Equals(_instName))
					return s;
			}
			return null;
		}
		
	}
}
