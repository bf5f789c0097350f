/*
 * Tests the ProModule licence logic: the purchase advert and how often it appears, a registration
 * that fails without leaving a licence, the registration code format, rejection of licence files
 * that are badly signed or made for another device, refusal of a map package carrying a licence
 * block, and version parsing. Wait turns the callback-based licence calls into blocking calls. The
 * licence is held in a static cache, so ForgetCachedLicence resets it after a test writes the
 * licence file, making the next check read the file again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class ProModuleTests
	{
		// The licence is read once and cached, as for the life of the app's process: a new process reads the file again.
		private static void ForgetCachedLicence()
		{
			// mLicenseInfoCache is a private static field, and its Reset method is called through
			// reflection.
			object lCache = typeof(ProModule).GetField("mLicenseInfoCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			lCache.GetType().GetMethod("Reset").Invoke(lCache, null);
		}

		private static Tuple<bool, string> Wait(Action<ProModule.LicenseUpdateComplete> aCall)
		{
			TaskCompletionSource<Tuple<bool, string>> lDone = new TaskCompletionSource<Tuple<bool, string>>();
			// TrySetResult ignores any callback after the first.
			aCall((aOk, aMsg) => lDone.TrySetResult(Tuple.Create(aOk, aMsg)));
			// Waits at most 40 seconds, so a callback that never comes fails the test instead of
			// hanging it.
			Assert.True(lDone.Task.Wait(40000));
			return lDone.Task.Result;
		}

		private static ProModule.LicenseInfo Enterprise(string aCode)
		{
			ProModule.LicenseInfo lInfo = new ProModule.LicenseInfo();
			lInfo.mType = ProModule.LicenseType.Enterprise;
			lInfo.mStatus = ProModule.LicenseStatus.Active;
			lInfo.mUserName = "tester";
			lInfo.mUserID = "1";
			// Local time a year ahead, labelled UTC without conversion. It only needs to lie far
			// in the future.
			lInfo.mExpirationUTC = DateTime.SpecifyKind(DateTime.Now.AddYears(1), DateTimeKind.Utc);
			lInfo.mRegistrationCode = aCode;
			return lInfo;
		}

		[Fact]
		public void PurchasePageAndTheAdEveryFourDays()
		{
			using (AppSession lApp = new AppSession())
			{
				// What the licence check calls when it finds no licence.
				Map.Configuration.LastProModuleAd = DateTime.Now.AddDays(-5);
				MainActivity.Instance.MainView.ShowPurchaseProModuleAd();
				Assert.Contains("pro_module_ad_purchase_button", lApp.Run("dump"));
				string lOut = lApp.Run("tap pro_module_ad_purchase_button", "dump");
				Assert.Contains("window opened: ProModulePurchaseView", lOut);
				Assert.Contains(AppStrings.GetSalesEmail(), lOut);
				// Showing the advert moves the stamp to now.
				Assert.True(Map.Configuration.LastProModuleAd > DateTime.Now.AddMinutes(-1));

				// Shown once per start, and not again within 4 days.
				Map.Configuration.LastProModuleAd = DateTime.Now.AddDays(-5);
				// Even after the stamp is moved back again, a second call in the same session
				// shows nothing.
				MainActivity.Instance.MainView.ShowPurchaseProModuleAd();
				Assert.DoesNotContain("pro_module_ad", lApp.Run("dump"));
			}
			using (AppSession lApp = new AppSession())
			{
				// In a new session, a stamp three days old is inside the four-day gap, so no
				// advert appears. The purchase view can still be opened from PurchaseProButton.
				Map.Configuration.LastProModuleAd = DateTime.Now.AddDays(-3);
				MainActivity.Instance.MainView.ShowPurchaseProModuleAd();
				Assert.DoesNotContain("pro_module_ad", lApp.Run("dump"));
				Assert.Contains("window opened: ProModulePurchaseView", lApp.Run("tap PurchaseProButton"));
			}
		}

		[Fact]
		public void RegistrationFailsCleanlyAndMakesNoLicence()
		{
			using (LoopbackProxy lProxy = new LoopbackProxy())
			using (AppSession lApp = new AppSession())
			{
				string lLic = FileSysUtils.GetProModuleLicenseFilename();
				// Reaches the register view through the configuration list's item 1. Confirm
				// starts out disabled.
				string lOut = lApp.Run("tap ConfigurationButton", "item list 1", "tap selvovan_login_switchuser", "dump");
				Assert.Contains("window opened: ProModuleRegisterView", lOut);
				Assert.Contains("#reg_confirm disabled", lOut);
				lOut = lApp.Run("tap reg_login", "text LoginDialogUserNameEditText tester", "text LoginDialogPasswordEditText secret",
					"tap LoginDialogButtonPositive", "dump");
				Assert.Contains("Login failed", lOut);
				Assert.Contains("EditText #reg_code", lOut);
				// Only the dump line for #reg_code is checked, so the code field stays disabled
				// after the failed login.
				Assert.Contains("disabled", lOut.Substring(lOut.IndexOf("#reg_code")).Split('\n')[0]);

				// What Confirm runs, with a well-formed code: the vendor is asked through the proxy, and refused.
				Tuple<bool, string> lResult = Wait(aDone => ProModule.CreateLicenseAsync(Enterprise("123456-AB12CD34"), aDone));
				Assert.False(lResult.Item1);
				Assert.False(File.Exists(lLic));
				Assert.False(ProModule.IsLicenseValid());
				Assert.False(ProModule.IsRegistered());
				// An https request through the proxy shows up as a CONNECT, which proves the
				// vendor's host was contacted.
				Assert.Contains("CONNECT www.mapvendor.example:443", lProxy.mRequests);

				// The demo code is local, and long expired.
				string lDemo = (string)typeof(ProModule).GetField("DemoRegCode", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
				lResult = Wait(aDone => ProModule.CreateLicenseAsync(Enterprise(lDemo), aDone));
				Assert.False(lResult.Item1);
				Assert.Contains("expired", lResult.Item2);
				Assert.False(File.Exists(lLic));
			}
		}

		[Fact]
		public void RegistrationCodeFormat()
		{
			// The accepted code shown is six digits, a hyphen and eight letters and digits. Five
			// digits, a letter among the digits, a symbol, a ninth character or a second hyphen
			// each make it fail.
			Assert.True(ProModule.ValidateRegistrationCodeFormat("123456-AB12CD34"));
			Assert.False(ProModule.ValidateRegistrationCodeFormat("12345-AB12CD34"));
			Assert.False(ProModule.ValidateRegistrationCodeFormat("12345A-AB12CD34"));
			Assert.False(ProModule.ValidateRegistrationCodeFormat("123456-AB12CD3!"));
			Assert.False(ProModule.ValidateRegistrationCodeFormat("123456-AB12CD345"));
			Assert.False(ProModule.ValidateRegistrationCodeFormat("123456-AB12-CD34"));
			// The format description text is not itself a valid code.
			Assert.False(ProModule.ValidateRegistrationCodeFormat(ProModule.GetRegistrationCodeFormat()));
		}

		[Fact]
		public void ALicenceFileForAnotherDeviceOrWithABadSignatureIsRejectedAndRemovedByTheCheck()
		{
			using (AppSession lApp = new AppSession())
			{
				string lLic = FileSysUtils.GetProModuleLicenseFilename();
				string lExp = DateTime.UtcNow.AddYears(1).ToString("o");
				try
				{
					// The first pass writes a file for this device with a signature that does not
					// verify. The second writes one for another device.
					foreach (string lDevice in new[] { Map.GetDeviceID(), "another-device" })
					{
						File.WriteAllText(lLic, EncryptionUtils.EncryptString("Type=Enterprise, Status=Active, Expiration=" + lExp + ", Platform=" + Map.GetAppOS() +
							", DeviceID=" + lDevice + ", UserName=tester, UserID=1, Registration=123456-AB12CD34, Sign=0123456789abcdef") + "\n");
						ForgetCachedLicence();
						Assert.False(ProModule.IsLicenseValid());
						Assert.False(ProModule.IsRegistered());
						ProModule.LicenseInfo lInfo = new ProModule.LicenseInfo();
						// Reading the file succeeds but reports the InvalidLicenseFile status.
						Assert.True(ProModule.GetLicenseInfo(ref lInfo));
						Assert.Equal(ProModule.LicenseStatus.InvalidLicenseFile, lInfo.mStatus);
						// The licence check (at start and hourly) removes it.
						Assert.True(Wait(aDone => ProModule.ValidateLicenseAsync(aDone)).Item1);
						Assert.False(File.Exists(lLic));
					}
					string lOut = lApp.Run("tap ConfigurationButton", "dump");
					Assert.Contains("\"Purchase Pro Module\"", lOut);
				}
				finally
				{
					File.Delete(lLic);
					ForgetCachedLicence();
				}
			}
		}

		[Fact]
		public void AnExportedPackageOpensButOneCarryingALicenceBlockIsRefused()
		{
			using (AppSession lApp = new AppSession())
			{
				string lDir = FileSysUtils.GetMapDirectory();
				lApp.Run("open " + PutMap("Lake.gmmp"), "wait 500");
				// The package is saved and reopened with its single overlay.
				SaveAndReopen(lApp, "Exported");
				Assert.Equal(1, Map.Instance.GetOverlayCount());

				// The same package with a licence block (its type, then its data) named in the header (offset and size at byte 25).
				string lLicensed = Path.Combine(lDir, "Licensed.gmmp");
				File.Copy(Path.Combine(lDir, "Exported.gmmp"), lLicensed);
				using (FileStream lFile = new FileStream(lLicensed, FileMode.Open))
				using (BinaryWriter lWriter = new BinaryWriter(lFile))
				{
					// The block is appended at the old end of the file, so the old length is its
					// offset.
					uint lOffset = (uint)lFile.Length;
					lFile.Seek(0, SeekOrigin.End);
					// The block is a 4-byte type followed by 16 bytes of data.
					lWriter.Write((uint)TelriRiaPackage.LicenseType.eFlexNodeLocked);
					lWriter.Write(new byte[16]);
					lFile.Seek(25, SeekOrigin.Begin);
					lWriter.Write(lOffset);
					// The header at byte 25 receives the offset and then the size, 4 + 16 = 20,
					// each as a 4-byte little-endian uint.
					lWriter.Write(4u + 16u);
				}
				TelriRiaPackage.LicenseInfo lInfo = new TelriRiaPackage.LicenseInfo();
				// The package reader finds the block and reports its type.
				Assert.True(TelriRiaPackage.GetLicenseInfo(lLicensed, ref lInfo));
				Assert.Equal(TelriRiaPackage.LicenseType.eFlexNodeLocked, lInfo.mType);
				string lOut = lApp.Run("open " + lLicensed, "wait 500", "dump");
				Assert.Contains("\"The package cannot be loaded.\"", lOut);
				Assert.Contains("\"Invalid licence.\"", lOut);
				// The package is refused, so it does not become the current file and no overlay is
				// loaded.
				Assert.NotEqual(lLicensed, Map.Instance.GetCurrentFilename());
				Assert.Equal(0, Map.Instance.GetOverlayCount());
			}
		}

		[Fact]
		public void VersionNumbersForTheOutdatedVersionCheckAreReadAndCompared()
		{
			uint lYear = 0, lMonth = 0, lDay = 0, lPatch = 0;
			bool lFree = false;
			ulong lOld = 0, lNew = 0;
			Assert.True(LicenseUtils.ParseVersion("2024.5.17", ref lYear, ref lMonth, ref lDay, ref lPatch, ref lFree, ref lOld));
			// The second string adds patch 2 and the free marker, and its packed number compares
			// higher than the first.
			Assert.True(LicenseUtils.ParseVersion("2024.5.17.2 free", ref lYear, ref lMonth, ref lDay, ref lPatch, ref lFree, ref lNew));
			Assert.True(lFree);
			Assert.Equal(2u, lPatch);
			Assert.True(lNew > lOld);
			// A month of 13, an unknown suffix and an all-zero version are each rejected.
			Assert.False(LicenseUtils.ParseVersion("2024.13.1", ref lYear, ref lMonth, ref lDay, ref lPatch, ref lFree, ref lNew));
			Assert.False(LicenseUtils.ParseVersion("2024.5.17 beta", ref lYear, ref lMonth, ref lDay, ref lPatch, ref lFree, ref lNew));
			Assert.False(LicenseUtils.ParseVersion("0.0.0.0", ref lYear, ref lMonth, ref lDay, ref lPatch, ref lFree, ref lNew));
		}
	}
}
