using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extra CA certificates (PEM) for HTTPS on Android, kept once each. Other platforms use their
/// own trust store, so the call does nothing there.
/// </summary>
public static class AndroidHttpsHelper
{
	public static readonly List<string> Certificates = new List<string>();

	public static void AddCertificate(string pem)
	{
		if (Application.platform == RuntimePlatform.Android && !Certificates.Contains(pem))
			Certificates.Add(pem);
	}
}
