namespace Engine.Utility
{
	/// <summary>
	/// Resolves the key of a [map_text:KEY] tag in a cinema script to the text shown in its place.
	/// </summary>
	public interface ITextReplaceMapper
	{
		string ReplaceText(string key);
	}
}
