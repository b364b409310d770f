/*
 * Loads key/value pairs from a text asset under Resources and then returns the mapped text for a
 * key, or the key itself when it has no entry. Each entry is a first word (the key) followed by
 * the rest of that line (the value), and "//" comment lines are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Engine.Utility
{
	public class TextReplaceMapper : MonoBehaviour, ITextReplaceMapper
	{
		public string mappingFilename;
		private Dictionary<string, string> _keyToTextReplaceMap = new Dictionary<string, string>();

		
		private void Start()
		{
			LoadMappingFile(mappingFilename);
		}
		
		public void LoadMappingFile(string filename)
		{
			// A file is read only when the name differs from the last one or the map is still
			// empty. Entries from a new file are added to the ones already held, and a repeated
			// key makes Dictionary.Add throw.
			if( filename != string.Empty && (mappingFilename != filename || _keyToTextReplaceMap.Count == 0) )
			{
				mappingFilename = filename;
				TextAsset textAsset = Resources.Load(filename) as TextAsset;
				if( textAsset != null )
				{
					TextParser parser = new TextParser(textAsset.text);
					while( !parser.EOF )
					{
						string key = parser.ParseWord();
						string value = parser.ParseLine();
						_keyToTextReplaceMap.Add(key, value);
					}
				}
			}
		}

		public string ReplaceText(string key)
		{
			if( _keyToTextReplaceMap.ContainsKey(key) )
			{
				return _keyToTextReplaceMap[key];
			}
			return key;
		}
	}
}
