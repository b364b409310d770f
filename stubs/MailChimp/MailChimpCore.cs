// Stand-in for the bought MailChimp sign-up component (written from what src/ calls, no vendor
// code): the newsletter sign-up service. It reaches no server: it keeps the list itself, one e-mail
// a line in a text file beside the prefs file, and Subscribe answers from it at once. Not an address
// (empty, no "@" with text on both sides, so also the "E-MAIL" placeholder): errored, no code. Already
// listed: errored, code 214. Otherwise the address is added and the answer is a success.
using System;
using System.IO;
using System.Xml;
using UnityEngine;

public class MailChimpCore : MonoBehaviour {
	public bool isErrored;

	public void Subscribe(string firstName, string lastName, string email, Action<XmlDocument> callback) {
		string list = Path.ChangeExtension(PlayerPrefs.file, ".signups.txt");
		int at = email.IndexOf('@');
		string answer = "<success/>";
		if (at < 1 || at == email.Length - 1) answer = "<error><message>Not an e-mail address.</message></error>";
		else if (File.Exists(list) && Array.IndexOf(File.ReadAllLines(list), email) >= 0) answer = "<error><code>214</code><message>Already subscribed.</message></error>";
		else File.AppendAllText(list, email + "\n");
		isErrored = answer != "<success/>";
		XmlDocument response = new XmlDocument();
		response.LoadXml(answer);
		if (callback != null) callback(response);
	}
}
