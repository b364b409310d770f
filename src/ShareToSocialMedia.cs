/*
 * Exposes two static entry points that take a subject, a title, a text and optional image bytes;
 * as written, both return without using their arguments.
 */
using UnityEngine;

public static class ShareToSocialMedia
{
	public static void ShareNew(string subjectText, string titleText, string text, byte[] imageBytes = null)
	{
	}

	public static void Share(string subjectText, string titleText, string text, byte[] imageBytes = null)
	{
	}
}
