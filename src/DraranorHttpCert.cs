using System.Net;
using System.Net.Security;

/// <summary>
/// Sets up server certificate checking for DraranorHttp's HTTPS requests, once per process.
/// </summary>
public static class DraranorHttpCert
{
	static bool initialised;

	/// <summary>
	/// A certificate is accepted only when the platform's own chain and name checks found no
	/// error.
	/// </summary>
	public static void Init()
	{
		if (initialised)
			return;
		initialised = true;
		ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
	}
}
