/*
 * Implements the license client over WCF: each call builds a fresh channel to the configured URL,
 * sends the request and returns the reply. Before the activation-code, certificate-field and email
 * requests are sent, SetOsParam adds culture, OS, .NET and program fields to them, and their
 * base64 replies are decoded to bytes. GetCertificate and the byte-payload calls pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using BraneDor.Core.Utilities.Info;

namespace BraneDor.Core.Service.License
{
	internal class LicenseServiceHelper : ILicenseServiceHelper
	{
		private readonly string _licenseUrl;

		public LicenseServiceHelper(string licenseUrl)
		{
			_licenseUrl = licenseUrl;
		}

		/// <summary>
		/// Each access creates a new binding, factory and channel, so no channel is shared between
		/// calls. Quotas are raised to int.MaxValue so that large license payloads fit; opening and
		/// closing may take one minute, and sending and receiving may take ten.
		/// </summary>
		private ILicenseServerExternal Client
		{
			get
			{
				var binding = new BasicHttpBinding(BasicHttpSecurityMode.None)
					{
						MaxBufferPoolSize = int.MaxValue,
						MaxBufferSize = int.MaxValue,
						MaxReceivedMessageSize = int.MaxValue,
						ReaderQuotas =
							{
								MaxArrayLength = int.MaxValue,
								MaxBytesPerRead = 8000,
								MaxDepth = 1024,
								MaxNameTableCharCount = 1024,
								MaxStringContentLength = int.MaxValue
							},
						OpenTimeout = new TimeSpan(0, 1, 0),
						CloseTimeout = new TimeSpan(0, 1, 0),
						ReceiveTimeout = new TimeSpan(0, 10, 0),
						SendTimeout = new TimeSpan(0, 10, 0),
					};
				var factory = new ChannelFactory<ILicenseServerExternal>(binding, _licenseUrl);
				ILicenseServerExternal channel = factory.CreateChannel();
				return channel;
			}
		}

		public byte[] LoadLicense(string activationcode)
		{
			var parameters = new Dictionary<string, string>() { { "activationcode", activationcode } };
			SetOsParam(parameters);
			var license = Client.GetLicense(parameters);

			// Throws FormatException if the reply is not valid base64.
			return Convert.FromBase64String(license);
		}

		public byte[][] LoadLicenseByCert(string serial, string drfo, string edrpou)
		{
			var parameters = new Dictionary<string, string>
				{
					{"serial", serial},
					{"drfo", drfo},
					{"edrpou", edrpou}
				};
			SetOsParam(parameters);
			var licenses = Client.GetLicenseByCert(parameters);

			// One decoded array per returned string, in server order; for example, two strings
			// yield a byte[2][], and an empty reply yields an empty array.
			var payload = new byte[licenses.Length][];

			for(var i = 0; i< licenses.Length;i++)
			{
				payload[i] = Convert.FromBase64String(licenses[i]);
			}

			return payload;
		}

		public void ResendActivationCode(string email)
		{
			var parameters = new Dictionary<string, string>() { { "email", email } };
			SetOsParam(parameters);
			Client.ResendActivationCode(parameters);
		}

		/// <summary>
		/// Writes through the indexer, so a caller entry with one of these keys is overwritten
		/// instead of causing a duplicate-key error.
		/// </summary>
		private void SetOsParam(Dictionary<string, string> dictionary)
		{
			OSVersionInfo osinfo =  new OSVersionInfo();
			dictionary["CurrentUICulture"] = Thread.CurrentThread.CurrentUICulture.Name;
			dictionary["osEdition"] = osinfo.Edition;
			dictionary["osName"] = osinfo.Name;
			dictionary["osServicePack"] = osinfo.ServicePack;
			dictionary["osVersion"] = osinfo.VersionString;
			dictionary["netVersion"] = Environment.Version.ToString();
			dictionary["program"] = LicenseConfiguration.Default.Program;
		}

		public Dictionary<string, string> GetCertificate(Dictionary<string, string> dictionary)
		{
			return Client.GetCertificate(dictionary);
		}

		public byte[] UseLicense(byte[] param)
		{
			// The helper's UseLicense maps to the server's RegisterLicense, and Slice and UseStart
			// likewise map to RegisterSlice and RegisterStart.
			return Client.RegisterLicense(param);
		}

		public byte[] Slice(byte[] param)
		{
			return Client.RegisterSlice(param);
		}

		public byte[] RroStart(byte[] param)
		{
			return Client.RroStart(param);
		}

		public byte[] RroSlice(byte[] param)
		{
			return Client.RroSlice(param);
		}

		public byte[] UseStart(byte[] param)
		{
			return Client.RegisterStart(param);
		}
	}
}
