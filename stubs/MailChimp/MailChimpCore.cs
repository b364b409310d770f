// Stand-in for the bought MailChimp sign-up component (written from what src/ calls, no vendor
// code): it reaches no server. Subscribe calls back at once as failed (isErrored true) with an
// error response that carries no code.
using System;
using System.Xml;
using UnityEngine;

public class MailChimpCore : MonoBehaviour {
	public bool isErrored;

	public void Subscribe(string firstName, string lastName, string email, Action<XmlDocument> callback) {
		isErrored = true;
		XmlDocument response = new XmlDocument();
		response.LoadXml("<error><message>No sign-up service in this build.</message></error>");
		if (callback != null) callback(response);
	}
}
