	/*
	 * Opens a HASP license session for one feature and answers licensing questions against that
	 * session. A constructor builds a scope XML string, logs in through
	 * AttemptSessionEstablishment and keeps the resulting Hasp handle in m_OpenLicense, which
	 * nearly every other member reads and which Dispose or Clear logs out and sets to null.
	 * IsLicensed is the main check: it trusts a recent presence check for a short time, then
	 * re-verifies that the key is present and runs a randomly chosen cryptographic challenge. The
	 * remaining members query key, feature and license-manager XML, read fixed offsets in the
	 * key's read-only and read-write memory, and detach a product to this host.
	 */
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Aladdin.HASP;
	using System.Xml.Linq;
	using System.Net;


namespace ValnoRo
{
	public partial class HaspFeatureStatus : IDisposable
	{
		/// <summary>
		/// Feature whose license the session is opened for; AttemptSessionEstablishment reads it
		/// again each time it reconnects.
		/// </summary>
		private HaspSRMFeatureId m_HaspFeature;
		/// <summary>
		/// Open session handle, or null when login failed or after Clear; members that need it
		/// either return a neutral value or throw InvalidOperationException when it is null.
		/// </summary>
		private Hasp m_OpenLicense;
		/// <summary>
		/// Scope XML used for login and reconnection; after a successful login through the first
		/// constructor it holds the scope info returned for the selected key.
		/// </summary>
		private string m_Scope;
		/// <summary>
		/// Time of the last confirmed key presence; VerifyLicensingOfFeature skips all key traffic
		/// while less than CachingTimeSpan minutes have passed since it.
		/// </summary>
		private DateTime m_LastKeyPresenceCheck;

		/// <summary>
		/// Computed once during type initialization and passed through VendorCode.DecryptFilter
		/// again at every login, info, recipient or detach call.
		/// </summary>
		private static string vendorCodeString = VendorCode.DecryptFilter(
            "8buJ7C8bVkIPVQCPitWTpyV4e/plqMVyoxGZtOcvHjduuYPInH/QTcsg1H2U27WWCB7LhRpfQZpeyLsqv3B0cy8aDCa12aY3M" +
            "arV9iVMslfP6zucuvEpkslReB94PQbNU77PNAYaLtz5QAD6n0KP+9FsdqsXJoDUtXdvJfZ8deBquj1hBHAYwoug24/yocWiiuS" +
            "nOht6sSRJ5fuOH6xbHPYUZU3Jm43a1QPzI79Wl6ypaIbmW1Mo+bZEZ3qxnG51dz91WaIJ7xZZ473QrR8HA90aHqqybkG0QbAWk" +
            "7OTdq7sm1FimvwMWDqHABaqG7m+x/rPzEfc4C67OvuD4ILsoNZQXfPgxWoP5GRzm/0+ocOdYVBzmqAkHOs870AKk001sqyBJrd" +
            "yYLeH6SBMI5yRoPg3lBGiLO6piHgzQFoKoFMl2wYjJKUfW47jv72B/pZ6+yqrXaXah45dResP6tJrCoadOq2pKaW0KxfgYluqH" +
            "NV3kdIaF116x1tmj0AnroN675AmPkzSGlnSIigBRZgoJds2Mf2B6hs+riLx2/FxTgK+qqErRLO78XlDvO8bDQY0zLRWARUOR0v" +
            "vICxvO7nEjWp4QYYYnwT+tSo8PL21o8fvxvMWnonAbrOC65FSis8RTAKwN9XzFo1nUpmxbMpRHFXxN3P2F1cxx94HrH6xFRs3N" +
            "SGe4W3BCrQPfb3hqNTxGLuwKctcu/mXeFeBbXH0D74jNTLgnoo1gerYJ2rVveYp/ijP+Lji7poGOAUiNiCNKT4p/RXbvEJq/VF" +
            "Z4Xkmv87n3MRiFOfAt8/tvfscxy40/qCIkCsNBe3Pqr7In8zyrkj0ev7Y1therAcSG4Wp+JPdPE+UqGTP4Fr9TG+k2ZtxpJ7of" +
            "6ti50TckDMWI28IO27WiwDRa2LwSaA3KYqxLnyNEjlKBenO47aksuHC5aiof/mo+kzewqhvE2BdqEnbIXLSfzHTKYnlkPqQ/GE" +
            "6niNjPtp8T7afLwWHaTGkLc1zKQxlr1IhRzw677W5PzPXOwTNd9BDayNdSgAMkve5VB+4b7Sasm24cyNZkJW7Mvn3aRSjrCuoD" +
            "5T8hhuiYW/IlbHhffsydoM3/TPG7U4WrPnD4QEqm13YvO7TCW6jJvVGlA1V1YtgyKRFpjxYq4sRxUN/5doacY0mRjkJUC2QlXX" +
            "GEfMNtI2bl+dw/ptIG6aLJ5YmPNVH7dYuKa4o6QjPvdhGp97sYGSeVW5fL75MSDX5qqGys1MHS2SjXYzWSloOeGvkp+Vz8CvNJ" +
            "vEloS/+enIpEOaqVxxsKPGpT0RKwOUgE+QgoOvMrED7+vqAKo7wNrhNDorclsIqdbQVtmVrMPUi7lLt0mxZl6mdQmD2NmhIu+B" +
            "B3WieB2mVTst8vMw9dlbSIiEYnmGlYnsGk9/FfZFQ0uVGDbLvjNVHYO0B5g8hUqq6PAL8T+8Y9RKQmvgk4YZ1X7Ny0aPpTTd+y" +
            "bi87gNfRKFRBc+EtknMTosY+Lk6Ohrn6AL8hEuq+2JXpVFgYbh7a+kgPm+0bLZ0a3NSgN5qOi7xzovFDn0Q9oPD6k+yCaEwk3u" +
            "bKg8A0dCciLbgB1CRFFILAIRrv8WpZSm7zNK6KPseTaIav0hDuPS8v7JARbvKtd0Pr1NIlVKXzUr2WzvTPnK+oC/Al0M5QvNJP" +
            "sPfYa7q/wVxLQ2aqeIghEnI7PzgQHDNnQ2Oyj+hMZxshSP4LqgQrStVGO42z7Qr+kyWoTsaENnMBRn0UWjQpCTbDyc/Z3XXaf2" +
            "NVsT+fDX+KWr8RvPhjvx5G+XAkitGTb/qySKUbr1+IStrTevYEFfrLTtFBvIU0M/YeK24m5wZCy+MBGe0wtJ+fy4YQiQe2ecSy" +
            "1SKJtyIm3YAnxmLaqqwJRYXBS+QdJSofTSkqFcMv9kiVGrcCvzvKNnJs67pdOqEnpr8IKesQ2ZzBwRHMc1t7Q7ZhUuUx8tfa47" +
            "rEd0kSSmu1frPz8e1tLCTMDlz+IPYRiNjW93WAIk1mdjEZ3nBaNvWEHOaSCXuIeM45j5PJzG8sANO2zUOLWV89v/01XeGT9bEu" +
            "xL8QW+wgK2Mcd43TlyHaGFvfyR7jLA50yQaIGY/xrWJ1nXlMmdVczmXQkLgtgOxln7xME4t8ZGLkA3sh65/9CuiijfrAUaDe0R" +
            "Q0aQlqLn96qb0dcHdVOfbg+CArPbWUF3z4MVqD+Rkc5v9PqHDnWFQc5qgJBzrPO9ACpNNNbKsgSa3cmC3h+0zOKYxArtmZt41T" +
            "4jTYkZYy9BJrLs42KF1CPf0hcDYTfPIQ3r8HgnNERZBSnS8jt62J/CWuHDcj4bv4VEFlG7k5Re8ubm7vFvYl7OfMLO6H4oiqvy" +
            "wHv20CMwZ+RPlwNB/ss2tV2hXCUZ+in24/at9Qn8+mSf5muCesionNrk6aGMqQ4PZqqMFCSxMTFAUCsDkaLYlWHbP7f/VYY4DI" +
            "f7hkgFB7VAb6lHErD+J3r/FJQoqCRoya22Ppo8SqXTM1yVSkEEIhdiMI5aZlSns8HKbnu61xMA1B+12+/JzM4YTwCMSRXlfLWW" +
            "aEf3o7lClUNoTDTgXbR/QFqhTRK1HkUJ/svqSeXnF6R52lXcOzV/i7cxHJ2l0DT4d8ymW0evwCYx5mw+nJdT0HPdmtRwnw+zm4" +
            "RiHwXeib5hv98gfGwMoOKSU8ACpDMwpvRIcj/Hx+KbPgu7xodUV/sazDfACL/Wg3aFr2KrJ7FSNkW/4ae0ZMY6egLlJpH87B+h" +
            "xQNMi3TVC9HJ6Mc1FhVHoOBhlxVnbxXDxDLP1R6qkGQEWhSfZv+Z2shnF+pUiy2IzLNDUnkN+nC/Wj8wK0X6tfSU3VOi0kZWCk" +
            "+g8P/KOz9stTdZXt/o8eWo5fNLsOcADVJPETJTL2MI9YWe1qREkREecKoD1NKkSfRnCYztDWXSPlj2nBDC/Ea7hzKiywSqMpU0" +
            "Pfiz2ngLJ4G/Zm4d4P8TmLEq7WTF3/NPBUHrwSiwPKCfGnHjtt8Uxqn7jRUNAgAjU2XZNLo7t5F1RdBmGgWippkmuXx+pS+zxO" +
            "pDWIqmszY8avQ7/cxtvFR/dQvI/mNG18EXsbR2KWmqD/crXcrkpi6UoyDRpXYXyJ4gQXj6+OTUQRFIRGtSCFCcedqzmxKzgOHy" +
            "/8wBEonl6hMdsEetV3LbQBSKfQmrug+ePDHzADC5IhCPDg4ujLXn0C34zi8QBSEPtIH5Rr066yRnTlF8cCgiZmX0PFBgweX84g" +
            "wNyH9y4k1z0spNrU9Mq0SXBm7HUHi9fKJspGkgv5+h1Jb/s8gqVyaQSCOgWW39YwKURYwDOtBU2LImvHzZErBpvy3ZYYNtKGAw" +
            "BDYwVrq9/8ZJhjXkJU2HJSDHKw5DRILCQB58E+13lNa/ZxONtJKbzG3FdHT0Z1nbbdxYEZN0PufVLnOMNzsj79KBup0g17W/ts" +
            "IPuU2W4hh8LGIMO3NoGlNM7qXmbP8+X74p476up/64nu10f9DPktoJDpyVOmiUdnKGhks1QDfnKotfZ7ZB5o5QhJoLuVdR/wzW" +
            "M6ofUJYwuJcWcGYXMIzQ+Fs6YAd3n...");

        #region [ Public Constructors ]

		/// <summary>
		/// Builds m_Scope from scope, logs in for the feature matching program, and records the
		/// time; a failed login leaves m_OpenLicense null rather than throwing, so IsLicensed later
		/// returns false.
		/// </summary>
		public HaspFeatureStatus(HaspSRMProgramId program, SearchScope scope, string networkServerName)
		{
			m_OpenLicense = null;

            // Search the key(s) that match the provided criteria
			switch (scope)
			{
				// Local scope search
				case SearchScope.Local:
				// Unlisted SearchScope values fall through to the Local case, an empty haspscope
				// that places no limit on which key is searched.
				default:
					{
						m_Scope = new XElement("haspscope").ToString();
					}
					break;

				// HL local loop back search
				case SearchScope.LocalHaspHL:
					{
						m_Scope =
							new XElement("haspscope",
								new XElement("hasp", new XAttribute("type", "Hasp-HL"),
									new XElement("license_manager", new XAttribute("hostname", "localhost")))).ToString();
					}
					break;

				// SL local loop back search
				case SearchScope.LocalHaspSL:
					{
						m_Scope =
							new XElement("haspscope",
								new XElement("hasp", new XAttribute("type", "Hasp-SL"),
									new XElement("license_manager", new XAttribute("hostname", "localhost")))).ToString();
					}
					break;

				// HL/SL local loop search
				case SearchScope.HostScope:
					{
						m_Scope =
							new XElement("haspscope",
								new XElement("license_manager", new XAttribute("hostname", "localhost"))).ToString();
					}
					break;

				// Caller provided search scope key
				case SearchScope.NetworkHostNameScope:
					{
						XAttribute serverId;
						// networkServerName must be non-null here because its Length is read; a
						// string that parses as an IP address becomes an ip attribute, any other
						// non-empty text a hostname attribute, and an empty string uses the
						// hostname "~localhost".
						if (networkServerName.Length > 0)
						{
							IPAddress asIp = null;
							if (IPAddress.TryParse(networkServerName, out asIp))
								serverId = new XAttribute("ip", asIp.ToString());
							else
								serverId = new XAttribute("hostname", networkServerName);
						}
						else
							serverId = new XAttribute("hostname", "~localhost");

						m_Scope =
							new XElement("haspscope",
								new XElement("license_manager", serverId)).ToString();
					}
					break;
			}

			// Cast relies on the program id having the same numeric value as a HaspSRMFeatureId
			// member.
			m_HaspFeature = (HaspSRMFeatureId)program;

			// The open session has to exist before ScopeToThisKey, which throws without one.
			Hasp license = AttemptSessionEstablishment();
			m_OpenLicense = license;

			// Once a session is open, m_Scope is narrowed to the key that was actually selected
			if (null != license)
				m_Scope = ScopeToThisKey();

			m_LastKeyPresenceCheck = DateTime.Now;
		}

		/// <summary>
		/// Limits the search to the key with id haspId; unlike the other constructor it keeps this
		/// scope and does not narrow it after login.
		/// </summary>
		public HaspFeatureStatus(HaspSRMFeatureId feature, string haspId)
		{
			m_Scope = FormatScopeToHaspId(haspId);
			m_HaspFeature = feature;
			m_OpenLicense = null;

			m_OpenLicense = AttemptSessionEstablishment();
			m_LastKeyPresenceCheck = DateTime.Now;
		}

		#endregion [ Public Constructors ]



		/// <summary>
		/// Leaves m_Scope and m_HaspFeature at their defaults, so calling
		/// AttemptSessionEstablishment on such an instance would log in with a null scope.
		/// </summary>
		private HaspFeatureStatus()
		{
			m_OpenLicense = null;
		}

		/// <summary>
		/// Returns a logged-in Hasp or null; a failed login gives null rather than an exception.
		/// </summary>
		private Hasp AttemptSessionEstablishment()
		{
			Hasp license = new Hasp(HaspFeature.FromFeature((int)m_HaspFeature));
			if (HaspStatus.StatusOk == license.Login(VendorCode.DecryptFilter(vendorCodeString), m_Scope))
				return license;

			// The unused handle is disposed here so that failed attempts, including repeated
			// reconnections from IsSessionValid, do not pile up.
			license.Dispose();
			return null;
		}

		private String FormatScopeToHaspId(String haspId)
		{

			XElement scopeInfo =
				new XElement(
					"haspscope",
					new XElement("hasp", new XAttribute("id", haspId)));

			return scopeInfo.ToString();
		}

		/// <summary>
		/// Unlike GetHaspSessionInfo, this returns null instead of throwing when no session is open
		/// or the query fails.
		/// </summary>
		private XElement GetHaspInfo(String format)
		{
			if (null != m_OpenLicense)
			{
				String localFormat =
						"<haspformat root=\"haspscope\">" +
						"    <hasp>" +
						"        <attribute name=\"id\" />" +
						"    </hasp>" +
						"</haspformat>";

				// Uses the ids of the key in the current session as the scope, so the static
				// Hasp.GetInfo query covers that key only.
				String fullFormat = GetHaspSessionInfo(localFormat).ToString();

				String info = string.Empty;
				if (HaspStatus.StatusOk == Hasp.GetInfo(fullFormat, format, VendorCode.DecryptFilter(vendorCodeString), ref info))
					return XElement.Parse(info);
			}

			return null;
		}


		/// <summary>
		/// Throws when no session is open or the query fails, so callers such as KeyInfo,
		/// BoundKeyType and IsDetached never see null from it.
		/// </summary>
		private XElement GetHaspSessionInfo(String format)
		{
			if (null == m_OpenLicense)
				throw new InvalidOperationException("Session not open");

			String result = string.Empty;
			HaspStatus stat = m_OpenLicense.GetSessionInfo(format, ref result);
			if (HaspStatus.StatusOk != stat)
				throw new ApplicationException(stat.ToString() + ":" + "GetHaspSessionInfo");

			return XElement.Parse(result);
		}

		#region [ Instance Methods ]
		/// <summary>
		/// Returns null when no session is open, otherwise a boxed DateTime read from the key's
		/// clock.
		/// </summary>
		public ValueType GetRtc()
		{
			if (null == m_OpenLicense)
				return null;

			DateTime retval = new DateTime();

			HaspStatus retStat = m_OpenLicense.GetRtc(ref retval);
			if (HaspStatus.StatusOk != retStat)
				throw new ApplicationException(retStat.ToString() + ":" + "GetRtc");

			// SpecifyKind only marks the value as UTC; the clock reading itself is not converted.
			retval = DateTime.SpecifyKind(retval, DateTimeKind.Utc);

			return retval;
		}
		#endregion [ Instance Methods ]

		/// <summary>
		/// Shared by all instances and used both to choose a challenge and to fill its test
		/// buffers.
		/// </summary>
		private static Random challengeRoulette = new Random();

		/// <summary>
		/// Returns true without touching the key while the cache window is open; otherwise checks
		/// that the key is present and runs one challenge. A challenge that fails twice while the
		/// session still looks valid does not change this result, but it sets the static
		/// crackedResultRoulette so that IsLicensed switches to its countdown path.
		/// </summary>
		private bool VerifyLicensingOfFeature()
		{
			if (null == m_OpenLicense)
				return false;

			// Only check for the feature presence every few minutes.
			TimeSpan tSpanLapse = TimeSpan.FromMinutes(CachingTimeSpan);
			// With CachingTimeSpan at 2, a call 90 seconds after the last successful check returns
			// true at once, while a call 3 minutes after runs the full check.
			if (DateTime.Now - m_LastKeyPresenceCheck <= tSpanLapse)
				return true;

			// Verify at least that the key is still present before doing more
			// cumbersome API requests.
			if (!this.IsSessionValid())
				return false;

			// Next(0, 40) yields 0 through 39: 0–9 selects encrypt-then-decrypt, 10–19
			// decrypt-then-encrypt, and 20–39 ChallengeFeature.
			int challengingMethod = challengeRoulette.Next(0, 40);
			// Each round trip gets a quarter of the draws, the feature challenge gets half
			if (challengingMethod < 10)
			{
			    // On a first failure the session is checked again before retrying, so a pulled key
			    // gives false and only a repeated failure on a present key sets
			    // crackedResultRoulette.
			    if (!ChallengeWithAnEncryptDecryptRoundTrip(m_OpenLicense))
			    {
                    if (!this.IsSessionValid())
						return false;
					else
						if (!ChallengeWithAnEncryptDecryptRoundTrip(m_OpenLicense))
							crackedResultRoulette = challengeRoulette;
			    }
			}
			else
				if (challengingMethod < 20)
				{
					if (!ChallengeWithADecryptEncryptRoundTrip(m_OpenLicense))
					{
						if (!this.IsSessionValid())
							return false;
						else
							if (!ChallengeWithADecryptEncryptRoundTrip(m_OpenLicense))
								crackedResultRoulette = challengeRoulette;
					}
				}
			else
				{
                    if (!Challenges.ChallengeFeature(m_OpenLicense))
                    {
                        if (!this.IsSessionValid())
							return false;
						else
							if (!Challenges.ChallengeFeature(m_OpenLicense))
								crackedResultRoulette = challengeRoulette;
                    }
				}

			// Also reached after a double challenge failure; from then on that result is reported
			// through IsLicensed's countdown.
			return true;
		}

		/// <summary>
		/// Encrypts 20 to 127 random bytes in place with the key, decrypts them, and succeeds only
		/// when every byte matches the copy taken beforehand.
		/// </summary>
		private bool ChallengeWithAnEncryptDecryptRoundTrip(Hasp license)
		{
			byte[] testa = new byte[challengeRoulette.Next(20, 128)];
			challengeRoulette.NextBytes(testa);

			// The copy is needed because Encrypt and Decrypt change testa in place.
			byte[] testb = (byte[])testa.Clone();

			if (HaspStatus.StatusOk != license.Encrypt(testa))
				return false;

			if (HaspStatus.StatusOk != license.Decrypt(testa))
				return false;

			int tSize = testa.Length;

			if (tSize != testb.Length)
				return false;

			for (int nL = 0; nL < tSize; ++nL)
				if (testa[nL] != testb[nL])
					return false;

			return true;
		}

		/// <summary>
		/// Same check as the encrypt-decrypt round trip with the two operations swapped, so a key
		/// that is present should still restore the original random bytes.
		/// </summary>
		private bool ChallengeWithADecryptEncryptRoundTrip(Hasp license)
		{
			byte[] testa = new byte[challengeRoulette.Next(20, 128)];
			challengeRoulette.NextBytes(testa);

			byte[] testb = (byte[])testa.Clone();

			if (HaspStatus.StatusOk != license.Decrypt(testa))
				return false;

			if (HaspStatus.StatusOk != license.Encrypt(testa))
				return false;

			int tSize = testa.Length;

			if (tSize != testb.Length)
				return false;

			for (int nL = 0; nL < tSize; ++nL)
				if (testa[nL] != testb[nL])
					return false;
			return true;
		}

		/// <summary>
		/// Reads ROMemorySize bytes, 18, starting at the product family's offset in the key's
		/// read-only file, and throws on any failure instead of returning partial data.
		/// </summary>
		private byte[] LoadROBuf()
		{
			Hasp lic = m_OpenLicense;
			if (null == lic)
				throw new InvalidOperationException("Session not open");

			using (HaspFile file = new HaspFile(lic.GetFile(HaspFileId.ReadOnly)))
			{
				if (!file.IsValid())
					throw new InvalidOperationException("File not open");

				byte[] roBuf = new byte[ROMemorySize];
				// All fixed positions used by FamilyVersion, NewPurchaseWarrantyLength and
				// GetReadOnlyMemory count from this offset.
				file.FilePos = ProductFamilySettings.GetROOffset();
				HaspStatus stat = file.Read(roBuf, 0, ROMemorySize);
				if (HaspStatus.StatusOk == stat)
					return roBuf;

				throw new ApplicationException(stat.ToString() + ":" + "LoadROBuf");
			}
		}

		/// <summary>
		/// Only schema major 1 is accepted; any other major throws without the file being opened.
		/// </summary>
		private byte[] LoadRWBuf(int schemaMajor, int schemaMinor)
		{
			Hasp lic = m_OpenLicense;
			if (null == lic)
				throw new InvalidOperationException("Session not open");

			// Minor 0 or 1 reads 8 bytes; minor 2 or later reads 25, which is those 8 bytes, the
			// lock type byte at index 8 and the 16 GUID bytes at indexes 9 to 24.
			int rwSize = 8;
			if (schemaMajor == 1)
			{
				// Schema 1.2 and later carry the hardware lock type and guid
				rwSize = (schemaMinor <= 1) ? rwSize : 25;

				using (HaspFile file = new HaspFile(lic.GetFile(HaspFileId.ReadWrite)))
				{
					byte[] rwBuf = new byte[rwSize];
					file.FilePos = ProductFamilySettings.GetRWOffset();
					HaspStatus stat = file.Read(rwBuf, 0, rwSize);
					if (HaspStatus.StatusOk == stat)
						return rwBuf;

					throw new ApplicationException(stat.ToString() + ":" + "LoadRWBuf");
				}
			}

			throw new ApplicationException("Schema major version mismatch");
		}

		#region [ IDisposable implementation ]

		private void ReleaseSession()
		{
			Clear(true);
		}

		/// <summary>
		/// Logs out through Clear; calling it a second time does nothing because m_OpenLicense is
		/// already null.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// With disposing false nothing happens; with true the session is logged out and
		/// m_OpenLicense set to null, after which most queries throw "Session not open".
		/// </summary>
		public void Clear(bool disposing)
		{
			if (disposing)
			{
				Hasp license = m_OpenLicense;
				if (null != license)
				{
					// Closes the session that was opened to verify the features
					license.Logout();
					m_OpenLicense = null;
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Clear(true);
			}
		}

		#endregion // IDisposable

		#region [ Public Instance Methods ]

		/// <summary>
		/// Until a challenge has failed twice, the answer comes from VerifyLicensingOfFeature.
		/// After that, because crackedResultRoulette and crackedCountDown are static, every
		/// instance takes the countdown path.
		/// </summary>
		public bool IsLicensed()
		{
			if (null != crackedResultRoulette)
			{
				// Each test method was seen to fail on a session that was open while
				// the key was pulled out.  When the test failure is seen we switch to
				// do adhoc checking of IsSessionValid() on subsequent calls so that
				// we can keep reporting to the caller that the session is still good
				// enough for several calls
				if (crackedCountDown <= 0)
					crackedCountDown = crackedResultRoulette.Next(1, 11);

				// Example: a draw of 7 is decremented to 6 and 5 on two calls, both of which
				// return IsSessionValid(); the next calls decrement it to 4, 3, 2, 1 and 0 and
				// return false, and once it reaches 0 the following call draws again.
				--crackedCountDown;
				if (crackedCountDown > 4)
					return IsSessionValid();
				else
					return false;
			}

			return VerifyLicensingOfFeature();
		}

        /////
        //  Hasp Services Methods
        //
        /////

		private FeatureInformation ParseCommonFeatureInfo(XElement feature, FeatureInformation commonInfo)
		{
			// Returns null, which drops the feature from GetFeatureList, when id is missing, not
			// an integer, or not a defined HaspSRMFeatureId value.
			XAttribute attr = feature.Attribute("id");
			if (null == attr)
				return null;

			int tempInt;
			if (!Int32.TryParse(attr.Value, out tempInt))
				return null;

			if (!Enum.IsDefined(typeof(HaspSRMFeatureId), tempInt))
				return null;

			commonInfo.Id = tempInt;

			bool tempBool;

			attr = feature.Attribute("usable");
			// Each flag counts as true only when its attribute exists and parses as a boolean that
			// is true; a missing flag or text such as "yes" gives false.
			commonInfo.Usable = (null != attr && Boolean.TryParse(attr.Value, out tempBool)) ? tempBool : false;

			attr = feature.Attribute("disabled");
			commonInfo.Disabled = (null != attr && Boolean.TryParse(attr.Value, out tempBool)) ? tempBool : false;

			attr = feature.Attribute("detachable");
			commonInfo.Detachable = (null != attr && Boolean.TryParse(attr.Value, out tempBool)) ? tempBool : false;

			attr = feature.Attribute("locked");
			commonInfo.Locked = (null != attr && Boolean.TryParse(attr.Value, out tempBool)) ? tempBool : false;

			return commonInfo;
		}

		private PerpetualFeatureInformation ParsePerpetualFeature(XElement feature)
		{
			// The cast holds because ParseCommonFeatureInfo returns the same instance it was
			// given, or null.
			return (PerpetualFeatureInformation)ParseCommonFeatureInfo(feature, new PerpetualFeatureInformation());
		}

		private ExpirationFeatureInformation ParseExpirationFeature(XElement feature)
		{
			// Expiration date fields are only filled in when the common parse succeeded; a missing
			// exp_date leaves DateTime.MinValue.
			ExpirationFeatureInformation expirationInfo = (ExpirationFeatureInformation)ParseCommonFeatureInfo(feature, new ExpirationFeatureInformation());

			if (null != expirationInfo)
			{
				XAttribute attr = feature.Attribute("expired");
				expirationInfo.Expired = (null != attr && Boolean.TryParse(attr.Value, out bool tempBool)) ? tempBool : false;
				expirationInfo.ExpirationDate = ParseDateAttribute(feature, "exp_date");
			}

			return expirationInfo;
		}

		private TrialFeatureInformation ParseTrialFeature(XElement feature)
		{
			TrialFeatureInformation trialInfo = (TrialFeatureInformation)ParseCommonFeatureInfo(feature, new TrialFeatureInformation());

			if (null != trialInfo)
			{
				XAttribute attr = feature.Attribute("expired");
				trialInfo.Expired = (null != attr && Boolean.TryParse(attr.Value, out bool tempBool)) ? tempBool : false;

				trialInfo.TrialStartTime = ParseDateAttribute(feature, "time_start");

				// ParseTimeSpanAttribute returns a boxed TimeSpan, zero when total_time is missing
				// or not an integer, so this unboxing cast succeeds.
				trialInfo.TrialLength = (TimeSpan)ParseTimeSpanAttribute(feature, "total_time");
			}

			return trialInfo;
		}

		/// <summary>
		/// Interprets count bytes as UTF-8 digit text, so bytes spelling "0003" give 3; anything
		/// that is not an integer throws.
		/// </summary>
		private int ParseInt(byte[] buf, int index, int count)
		{
			int value;
			if (!Int32.TryParse(Encoding.UTF8.GetString(buf, index, count), out value))
				throw new ApplicationException("Memory parse error");

			return value;
		}


		/// <summary>
		/// Returns the update-info XML for the open key and throws when there is no session or the
		/// query fails.
		/// </summary>
		internal string GetUpdateC2V()
		{
			Hasp lic = m_OpenLicense;
			if (null == lic)
				throw new InvalidOperationException("Session not open");

			string format = "<haspformat format=\"updateinfo\"/>";

			String msgResult = null;
			HaspStatus stat = lic.GetSessionInfo(format, ref msgResult);
			if (HaspStatus.StatusOk != stat)
				throw new ApplicationException(stat.ToString() + ":" + "GetHaspSessionInfo");

			return msgResult;
		}

		/// <summary>
		/// Parses the first four read-only bytes as the schema version and hands the whole 18-byte
		/// buffer to ROMemoryBuffer.
		/// </summary>
		internal ROMemoryBuffer GetReadOnlyMemory()
		{
			// First four bytes are the schema format, major then minor
			byte[] roBuf = LoadROBuf();

			// Bytes spelling "0102" give major 1 and minor 2, the lowest version that allows the
			// hardware lock members.
			string schemaMajorText = Encoding.UTF8.GetString(roBuf, 0, 2);
			string schemaMinorText = Encoding.UTF8.GetString(roBuf, 2, 2);

			int schemaMajor, schemaMinor;
			if (Int32.TryParse(schemaMajorText, out schemaMajor) && Int32.TryParse(schemaMinorText, out schemaMinor))
				return new ROMemoryBuffer(schemaMajor, schemaMinor, roBuf);

			throw new ApplicationException("Can't parse memory schema");
		}

		/// <summary>
		/// Static: queries the local license manager for its id, time, hostname, version and host
		/// fingerprint without needing an open session, and DetachProductHelper sends the result as
		/// the recipient of a detached license.
		/// </summary>
		internal static String GetRecipientInfo()
		{
			string format =
				"<haspformat root=\"location\">" +
				"  <license_manager>" +
				"    <attribute name=\"id\" />" +
				"    <attribute name=\"time\" />" +
				"    <element name=\"hostname\" />" +
				"    <element name=\"version\" />" +
				"    <element name=\"host_fingerprint\" />" +
				"  </license_manager>" +
				"</haspformat>";

			String scope =
				"<haspscope>" +
				"  <license_manager hostname=\"localhost\" />" +
				"</haspscope>";

			String recipientInfo = null;
			HaspStatus stat = Hasp.GetInfo(scope, format, VendorCode.DecryptFilter(vendorCodeString), ref recipientInfo);
			if (HaspStatus.StatusOk != stat)
				throw new ApplicationException(stat.ToString() + ":" + String.Empty);

			return recipientInfo;
		}

		/// <summary>
		/// Returns the host_fingerprint text; when crc is non-null and the element has a crc
		/// attribute, that value is also written through the pointer. Any missing element makes it
		/// throw.
		/// </summary>
		internal static unsafe String GetHostFingerprint(long* crc)
		{
			XElement infoResult = XElement.Parse(GetRecipientInfo());
			if (infoResult != null)
			{
				XElement licenseManagerResult = infoResult.Element("license_manager");
				if (licenseManagerResult != null)
				{
					XElement fingerPrintElement = licenseManagerResult.Element("host_fingerprint");
					if (fingerPrintElement != null)
					{
						if (crc != null)
						{
							XAttribute crcAttribute = fingerPrintElement.Attribute("crc");
							if (crcAttribute != null)
							{
								*crc = long.Parse(crcAttribute.Value);
							}
						}

						return fingerPrintElement.Value;
					}
				}
			}

			throw new ApplicationException("Xml layout exception in GetHostFingerprint");
		}

		/// <summary>
		/// Returns false when no session exists. Otherwise a usable="true" feature confirms the key
		/// and refreshes the presence time; failing that, one new login with m_Scope is tried and,
		/// if it works, replaces the current handle.
		/// </summary>
		public bool IsSessionValid()
		{
			if (null != m_OpenLicense)
			{
                // Test to see that the key has not been removed
				string format =
					"<haspformat root=\"hasp_info\">" +
					"    <feature>" +
					"       <attribute name=\"usable\" />" +
					"    </feature>" +
					"</haspformat>";

				String info = null;

				// This is a plain substring test on the returned XML, so any feature reported as
				// usable is enough.
				if (HaspStatus.StatusOk == m_OpenLicense.GetSessionInfo(format, ref info)
					&& true == info.Contains("usable=\"true\""))
				{
					m_LastKeyPresenceCheck = DateTime.Now;
					return true;
				}

				// Else if the key doesn't seem to be present, try to reconnect to the key with the same search scope criteria
				Hasp reconnectedLicense = AttemptSessionEstablishment();

				// Because m_Scope was narrowed after the first login, the reconnection searches
				// for the same key as before.
				if (null != reconnectedLicense)
				{
					// Close current connection.
					if (null != m_OpenLicense) m_OpenLicense.Dispose();

					m_OpenLicense = reconnectedLicense;
					m_LastKeyPresenceCheck = DateTime.Now;
					return true;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Returns the feature id stored at construction; it needs no open session.
		/// </summary>
		public HaspSRMFeatureId HaspSRMFeature()
		{
			return m_HaspFeature;
		}

        ////  Query Info Format responses  //////////

		public XElement KeyInfo()
		{
			return GetHaspSessionInfo(Hasp.KeyInfo);
		}

		/// <summary>
		/// Returns null rather than throwing when no session is open or the query fails, which
		/// GetFeatureList turns into InvalidOperationException.
		/// </summary>
		public XElement FeatureInfoList()
		{
			String format =
				"<haspformat root=\"hasp_info\">" +
				"    <feature>" +
				"       <attribute name=\"id\" />" +
				"       <attribute name=\"expired\" />" +
				"       <attribute name=\"disabled\" />" +
				"       <attribute name=\"usable\" />" +
				"       <attribute name=\"detachable\" />" +
				"       <attribute name=\"license\" />" +
				"    </feature>" +
				"</haspformat>";

			return GetHaspInfo(format);
		}

		/// <summary>
		/// Walks keyspec/hasp/haspid in the key info and throws when any level is missing.
		/// </summary>
		public String HaspId()
		{
			XElement keyspec = KeyInfo().Element("keyspec");

			if (null != keyspec)
			{
				XElement hasp = keyspec.Element("hasp");
				if (null != hasp)
				{
					XElement haspId = hasp.Element("haspid");
					if (null != haspId)
						return haspId.Value;
				}
			}

			throw new ApplicationException("KeyInfo xml doesn't define haspid");
		}

		/// <summary>
		/// Family version is the two digit characters at bytes 4 and 5 of read-only memory, for
		/// example "03" gives 3.
		/// </summary>
		public int FamilyVersion()
		{
			ROMemoryBuffer memory = GetReadOnlyMemory();
			if (memory.SchemaMajor <= 1)
				// schema version 1, address knowledge good
				return ParseInt(memory.RawMemory, 4, 2);
			else
				throw new ApplicationException("Unknown schema");
		}

		/// <summary>
		/// Warranty length is the four digit characters at bytes 14 to 17, the last four of the
		/// 18-byte buffer.
		/// </summary>
		public int NewPurchaseWarrantyLength()
		{
			ROMemoryBuffer memory = GetReadOnlyMemory();
			if (memory.SchemaMajor <= 1)
				// schema version 1, address knowledge good
				return ParseInt(memory.RawMemory, 14, 4);
			else
				throw new ApplicationException("Unknown schema");
		}

		/// <summary>
		/// Works only on an HL key with schema 1.2 or later; other key types throw
		/// InvalidOperationException and older schemas throw ApplicationException.
		/// </summary>
		public HardwareLockType GetHardwareLockType()
		{
			if (BoundKeyType() != KeyType.HaspHlKey)
				throw new InvalidOperationException();

			ROMemoryBuffer memory = GetReadOnlyMemory();
			int schemaMajor = memory.SchemaMajor;
			if (schemaMajor <= 1) // schema version 1, address knowledge good
				if (memory.SchemaMinor >= 2)
				{
					byte[] buf = LoadRWBuf(schemaMajor, memory.SchemaMinor);

					// A byte matching None, Machine or Network is returned as that type, and any
					// other value gives Invalid instead of an exception.
					int hwLock = buf[8];
					switch (hwLock)
					{
						case (int)HardwareLockType.None:
						case (int)HardwareLockType.Machine:
						case (int)HardwareLockType.Network:
							return (HardwareLockType)hwLock;
						default:
							return HardwareLockType.Invalid;
					}
				}

			throw new ApplicationException("Unsupported schema");
		}
		/// <summary>
		/// Reads the same 16 bytes that SetHardwareGuidLock writes, directly from the read-write
		/// file at offset + 9.
		/// </summary>
		public Guid GetHardwareGuidLock()
		{
			if (BoundKeyType() != KeyType.HaspHlKey)
				throw new InvalidOperationException();

			ROMemoryBuffer memory = GetReadOnlyMemory();
			if (memory.SchemaMajor <= 1 && memory.SchemaMinor >= 2) // schema version 1, address knowledge good
			{
				using (HaspFile file = new HaspFile(m_OpenLicense.GetFile(HaspFileId.ReadWrite)))
				{
					byte[] realBuf = new byte[16];
					file.FilePos = ProductFamilySettings.GetRWOffset() + 9;
					HaspStatus result = file.Read(realBuf, 0, 16);
					if (result != HaspStatus.StatusOk)
						throw new ApplicationException(result.ToString() + ":" + "GetHardwareGuidLock");

					return new Guid(realBuf);
				}
			}
			else
			{
				throw new ApplicationException("Unsupported schema");
			}
		}

		/// <summary>
		/// Writes the lock type byte at RW offset + 8 and then the GUID at + 9; if the byte write
		/// fails, the GUID is not written and the method throws.
		/// </summary>
		public void SetHardwareGuidLock(Guid guid, HardwareLockType guidType)
		{
			if (BoundKeyType() != KeyType.HaspHlKey)
				throw new InvalidOperationException();

			HaspStatus stat;

			ROMemoryBuffer memory = GetReadOnlyMemory();
			if (memory.SchemaMajor <= 1 && memory.SchemaMinor >= 2) // schema version 1, address knowledge good
			{
				using (HaspFile file = new HaspFile(m_OpenLicense.GetFile(HaspFileId.ReadWrite)))
				{
					file.FilePos = ProductFamilySettings.GetRWOffset() + 8;
					stat = file.Write((byte)guidType);

					file.FilePos = ProductFamilySettings.GetRWOffset() + 9;
					if (stat == HaspStatus.StatusOk)
					{
						stat = file.Write(guid.ToByteArray(), 0, 16);
						if (stat == HaspStatus.StatusOk)
							return;
					}

					throw new ApplicationException(stat.ToString() + ":" + "GetHardwareGuidLock");
				}
			}
			else
			{
				throw new ApplicationException("Unsupported schema");
			}
		}

		/// <summary>
		/// Writes a fixed GUID together with HardwareLockType.None through SetHardwareGuidLock, so
		/// the same key-type and schema checks apply.
		/// </summary>
		public void ResetHardwareGuidLock()
		{
			Guid guid = Guid.Parse("30303030-3030-3030-3030-303030303030");
			SetHardwareGuidLock(guid, HardwareLockType.None);
		}

        /////
        //  Hasp Licensings Support Services Methods
        //
        /////

		private static unsafe HaspFeatureStatus_UnManaged* mObjCreator = NativeModule.CreateUnmanagedInstance();

		/// <summary>
		/// Null until a challenge fails twice on a valid session; because it is static, setting it
		/// changes IsLicensed for every instance in the process.
		/// </summary>
		private static Random crackedResultRoulette = null;
		/// <summary>
		/// Calls remaining in the current countdown round; it is static and only used while
		/// crackedResultRoulette is set.
		/// </summary>
		private static int crackedCountDown = 0;

		/// <summary>
		/// Returns the name and IP of the license manager serving the session, or null when no
		/// element has a hostname attribute.
		/// </summary>
		public Server BoundKeyServer()
		{
			XElement licStatus = GetHaspSessionInfo(
				"<haspformat  root=\"hasp_info\">" +
				"  <license_manager>" +
				"    <attribute name=\"hostname\" />" +
				"    <attribute name=\"ip\" />" +
				"  </license_manager> " +
				"</haspformat>");

			Server mgrServer = null;
			// If several elements carry a hostname, the last one wins.
			foreach (XElement licMgr in licStatus.Elements())
				if (licMgr != null)
				{
					String mgrName = (String)licMgr.Attribute("hostname");
					if (mgrName != null)
					{
						String mgrIp = (String)licMgr.Attribute("ip");
						mgrServer = new Server();
						mgrServer.Name = mgrName;
						mgrServer.Ip = mgrIp;
					}
				}

			return mgrServer;
		}

		/// <summary>
		/// The first keycaps child named haspsl or hasphl decides the type; NoKey is returned only
		/// when neither appears.
		/// </summary>
		public KeyType BoundKeyType()
		{
			foreach (XElement keyCaps in GetHaspSessionInfo(Hasp.KeyInfo).Descendants("keycaps"))
				foreach (XElement keyCap in keyCaps.Elements()) 
				{
					String kcName = keyCap.Name.ToString();
					if (kcName == "haspsl")
						return KeyType.HaspSlKey;
					else if (kcName == "hasphl")
						return KeyType.HaspHlKey;
				}

			return KeyType.NoKey;
		}

		/// <summary>
		/// Turns each feature element into perpetual, trial or expiration information; other
		/// license types and features rejected by ParseCommonFeatureInfo are skipped.
		/// </summary>
		public IList<FeatureInformation> GetFeatureList()
		{
			XElement features = FeatureInfoList();

			if (null == features)
				throw new InvalidOperationException();

			List<FeatureInformation> results = new List<FeatureInformation>();
			foreach (XElement featureNode in features.Elements("feature"))
			{
				// Throws NullReferenceException for a feature element with no license_type
				// attribute.
				String license_type = featureNode.Attribute("license_type").Value;

				FeatureInformation featInfo = null;
				if (license_type == "perpetual")
					featInfo = ParsePerpetualFeature(featureNode);
				else if (license_type == "trial")
					featInfo = ParseTrialFeature(featureNode);
				else if (license_type == "expiration")
					featInfo = ParseExpirationFeature(featureNode);

				if (null != featInfo)
					results.Add(featInfo);
			}

			return results;
		}
		/// <summary>
		/// Gives false both when the attribute is missing and when it does not parse as a boolean.
		/// </summary>
		public bool ParseBoolAttribute(XElement feature, String attributeName)
		{
			XAttribute boolAttrib = feature.Attribute(attributeName);

			if (null != boolAttrib)
			{
				if (Boolean.TryParse(boolAttrib.Value, out bool retval))
				{
					return retval;
				}
			}

			return false;
		}

		/// <summary>
		/// Converts a whole number of seconds, for example "86400" to one day, and returns a boxed
		/// TimeSpan.Zero for a missing or non-integer value.
		/// </summary>
		public ValueType ParseTimeSpanAttribute(XElement feature, String attributeName)
		{
			XAttribute attr = feature.Attribute(attributeName);

			if (null != attr)
			{
				if (Int32.TryParse(attr.Value, out int seconds))
				{
					return TimeSpan.FromSeconds(seconds);
				}
			}

			return default(TimeSpan);
		}

		/// <summary>
		/// Treats the attribute as Unix seconds and returns UTC, for example "0" becomes 1970-01-01
		/// UTC; a missing or unparseable value gives DateTime.MinValue.
		/// </summary>
		public DateTime ParseDateAttribute(XElement feature, String attributeName)
		{
			XAttribute attr = feature.Attribute(attributeName);

			if (null != attr)
			{
				if (Int64.TryParse(attr.Value, out long seconds))
				{
					return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
				}
			}

			return default(DateTime);
		}
		/// <summary>
		/// Minutes during which VerifyLicensingOfFeature trusts m_LastKeyPresenceCheck without
		/// querying the key.
		/// </summary>
		private int CachingTimeSpan = 2;
		/// <summary>
		/// Byte count read from read-only memory: the 4-byte schema, then the fields up to the
		/// warranty length at bytes 14 to 17.
		/// </summary>
		private int ROMemorySize = 18;

        #endregion

        #region [ Hasp Detach support ]

		///     begin of Hasp Detach Support  /////////

		public bool IsDetached()
		{
			// The first hasp element carrying a recipient attribute decides; the value must be
			// exactly "true", compared ordinally.
			string format =
				"<haspformat root=\"hasp_info\">" +
				"  <hasp>" +
				"    <attribute name=\"recipient\" />" +
				"  </hasp>" +
				"</haspformat>";

			foreach (XElement hasp in GetHaspSessionInfo(format).Descendants("hasp"))
			{
				XAttribute boolAttrib = hasp.Attribute("recipient");
				if (null != boolAttrib)
					return 0 == String.CompareOrdinal("true", boolAttrib.Value);
			}

			return false;
		}


		/// <summary>
		/// Returns the product name only when detachable is exactly "true"; otherwise, or when no
		/// product is found, returns null.
		/// </summary>
		public String DetachableProductName()
		{
			XElement prodElem = OwningProductElement();
			if (null != prodElem)
			{
				XAttribute detachable = prodElem.Attribute("detachable");
				if (null != detachable)
					if (0 == String.CompareOrdinal("true", detachable.Value))
						return prodElem.Attribute("name").Value;
			}

			return null;
		}

		/// <summary>
		/// Returns the first product element in the session info, or null when there is none.
		/// </summary>
		public XElement OwningProductElement()
		{
			if (null == m_OpenLicense)
				throw new InvalidOperationException("Session not open");

			ScopeToThisKey();

			string format =
				"<?xml version=\"1.0\" encoding=\"UTF-8\" ?>"+
				"<haspformat>" +
				"  <product>" +
				"    <attribute name=\"id\"/>" +
				"    <attribute name=\"name\"/>" +
				"    <attribute name=\"detachable\" />" +
				"  </product>" +
				"</haspformat>";

			XElement applicationInfo = GetHaspSessionInfo ( format );
			if (null == applicationInfo)
				return null;

			foreach (XElement product in applicationInfo.Descendants("product"))
			{
				return product;
			}

			return null;
		}


		/// <summary>
		/// Returns the session's scope info listing the ids of the key in use, the value the first
		/// constructor stores in m_Scope for later reconnections.
		/// </summary>
		private String ScopeToThisKey()
		{
			if (null == m_OpenLicense)
				throw new InvalidOperationException("Session not open");

            // Query the key spec to find the key(s) actually present
            String format =
            "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
            "<haspformat root=\"haspscope\">"+
            "<hasp>"+
            "<attribute name=\"id\" />"+
            "</hasp>"+
            "</haspformat>";

			String scopeInfo = string.Empty;
			HaspStatus stat = m_OpenLicense.GetSessionInfo(format, ref scopeInfo);
			if (HaspStatus.StatusOk != stat)
				throw new ApplicationException(stat.ToString() + ":" + "ScopeToThisKey");

			// Return HASP ID attribute node from scope response
			return scopeInfo;
		}

		/// <summary>
		/// Builds a scope naming this key's id and the owning product's id, and throws when either
		/// element is missing.
		/// </summary>
		private String FormatDetachScope()
		{
			XElement owner = OwningProductElement();
			if (null != owner)
			{
				XAttribute productId = owner.Attribute("id");
				if (null != productId)
					return new XElement
					("haspscope", 
					 new XElement("hasp", 
						     new XAttribute("id", HaspId()),
						 new XElement("product", new XAttribute("id", productId.Value))))
					.ToString();
			}

			throw new ApplicationException("Xml layout exception in FormatDetachScope");
		}
        #endregion

        #region [ Hasp feature expiration and detaching API ]

		/// <summary>
		/// Detaches with no duration element, leaving the length to the license's own settings.
		/// </summary>
		public DetachResult DetachProduct()
		{
		    String detachAction = "<detach></detach>";
			return DetachProductHelper(detachAction);
		}

		/// <summary>
		/// Rejects values below 1; a duration of 7 produces
		/// "&lt;detach&gt;&lt;duration&gt;7&lt;/duration&gt;&lt;/detach&gt;".
		/// </summary>
		public DetachResult DetachProduct(int duration)
		{
			if (duration < 1)
				throw new ArgumentOutOfRangeException("The detach period must be > 0");
			String detachAction = string.Format("<detach><duration>{0}</duration></detach>", duration);

			return DetachProductHelper(detachAction);
		}

		/// <summary>
		/// Requires an open session and a detachable product, asks for a detached license addressed
		/// to this host, then applies it with Hasp.Update; only a successful update returns
		/// Success.
		/// </summary>
		private DetachResult DetachProductHelper(String detachAction)
		{
			if (null == m_OpenLicense)
				throw new InvalidOperationException("Session not open");

			if (null == DetachableProductName())
				throw new InvalidOperationException("The product doesn't authorize detaching");

			String scope = FormatDetachScope();

			String myInfo = HaspFeatureStatus.GetRecipientInfo();

			String detachLicense = null;
			HaspStatus stat = Hasp.Detach(detachAction, scope, VendorCode.DecryptFilter(vendorCodeString), myInfo, ref detachLicense);
			// Two refusal codes become results instead of exceptions: AccessDenied is reported as
			// AlreadyDetached and InvalidDuration as Dormant.
			if (HaspStatus.AccessDenied == stat)
				return DetachResult.AlreadyDetached;
			else if (HaspStatus.InvalidDuration == stat)
				return DetachResult.Dormant;
			else if (HaspStatus.StatusOk != stat)
				throw new ApplicationException(stat.ToString() + ":" + String.Empty);

			String updateInfo = null;

			// The detached license only takes effect on this host once this update succeeds.
			stat = Hasp.Update(detachLicense, ref updateInfo);

			if (HaspStatus.StatusOk != stat)
				throw new ApplicationException(stat.ToString() + ":" + String.Empty);

			return DetachResult.Success;
		}

		///     end of Hasp Detach Support /////////

		#endregion


        #region [ Public methods to keep DLL portability up ]

		public string GetSessionInfo()
		{
			// Returns an empty string when no session is open instead of throwing, unlike most
			// other session queries.
			if (null == m_OpenLicense)
				return string.Empty;

			String results = string.Empty;
			HaspStatus stat = m_OpenLicense.GetSessionInfo(Hasp.SessionInfo, ref results);
			if (HaspStatus.StatusOk != stat)
				throw new ApplicationException(stat.ToString() + ":" + "GetHaspSessionInfo");

			return results;
		}
        #endregion

		/// <summary>
		/// Holds the schema version parsed from the first four bytes along with the full buffer, so
		/// callers index RawMemory by absolute position.
		/// </summary>
		internal class ROMemoryBuffer
		{
			public int SchemaMajor;
			public int SchemaMinor;
			public byte[] RawMemory;

			public ROMemoryBuffer(int aSchemaMajor, int aSchemaMinor, byte[] aRawMemory)
			{
				SchemaMajor = aSchemaMajor;
				SchemaMinor = aSchemaMinor;
				RawMemory = aRawMemory;
			}
		}

	}
}
