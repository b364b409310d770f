/*
 * Reads tokens off the front of a string: every parse call cuts what it read from the stored text,
 * so tokens come back in the order they appear. Lines whose first non-separator characters are
 * "//" are treated as comments and dropped before words and lines are read. Separators default to
 * carriage return, newline, tab and space, and they are trimmed between words.
 */
using System;
using UnityEngine;

namespace Engine.Utility
{
	public class TextParser
	{
		private static char[] defaultWordSeparators = { '\r', '\n', '\t', ' ' };
		
		// Properties.
		public bool EOF
		{
			get {
				// Reading EOF also changes the parser, because it trims separators off both ends
				// of the remaining text.
				text = text.TrimStart(wordSeparators);
				text = text.TrimEnd(wordSeparators);
				return text.Length == 0;
			}
		}
		
		// Internals.
		private char[] wordSeparators;
		private string text;
		
		// Methods.
		public TextParser(string text) : this(text, defaultWordSeparators) { }
		public TextParser(string text, char[] wordSeparators)
		{
			this.text = text;
			this.wordSeparators = wordSeparators;
			_SkipComments();
		}
		
		/// <summary>
		/// Takes the next character exactly as it stands, without skipping separators or comments
		/// first.
		/// </summary>
		public char ParseCharacter()
		{
			char c = text[0];
			text = text.Substring(1);
			return c;
		}
		
		public string ParseWord()
		{
			string str = string.Empty;
			
			_SkipComments();
			if( text.Length > 0 )
			{
				// When no separator is left, _LowestIndex returns the text length, so the word is
				// the whole remainder. For "key value", index is 3, the word is "key" and "value"
				// remains.
				int index = _LowestIndex(wordSeparators);
				str = text.Substring(0, index);
				text = text.Substring(Mathf.Min(index+1, text.Length));
			}
			text = text.TrimStart(wordSeparators);
			return str;
		}
		
		public string ParseLine() 
		{
			_SkipComments();
			return _ParseLine();
		}
		
		public bool PeekIsWord()
		{
			return !PeekIsNumber();
		}

		public bool PeekIsNumber()
		{
			_SkipComments();
			
			bool isNumber = false;
			
			if( !EOF )
			{
				for( char n='0'; n <= '9'; ++n )
				{
					// The first character is compared with each digit from '0' to '9', so only a
					// leading digit counts; "-1" or ".5" are seen as words.
					isNumber |= n == text[0];
				}
			}
			return isNumber;
		}
		
		public char PeekCharacter()
		{
			if( text.Length > 0 )
			{
				return text[0];
			}
			return '\0';
		}
		
		private int _LowestIndex(params char[] charactersToTest)
		{
			int result = int.MaxValue;
			foreach( char testChar in charactersToTest )
			{
				int index = text.IndexOf(testChar);
				if( index != -1 )
				{
					result = Mathf.Min(result, index);
				}
			}
			// int.MaxValue is still the result only if none of the characters was found.
			if( result == int.MaxValue ) return text.Length;
			return result;
		}
		
		private string _ParseLine()
		{
			int index = text.IndexOf('\n');
			
			string line;
			if( index != -1 )
			{
				line = text.Substring(0, index);
				text = text.Substring(index + 1);
			}
			else
			{
				line = text;
				text = string.Empty;
			}
			// Strips '\r' from both ends so that Windows line endings are not kept in the returned
			// line.
			line = line.Trim(new char[] {'\r'});
			return line;
		}
		
		private void _SkipComments()
		{
			text = text.TrimStart(wordSeparators);
			while( !EOF && text.StartsWith("//", StringComparison.Ordinal) )
			{
				_ParseLine();
				text = text.TrimStart(wordSeparators);
			}
		}
		
	}
	
}
