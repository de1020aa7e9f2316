/*
 * Builds a machine identifier string from values read through WMI queries and from the registry.
 * GenerateLicenseKey calls each private reader once, then wraps every non-empty value in a tag
 * letter and brackets and joins them in a fixed order. Each reader returns an empty string when
 * its query yields no match or throws, and it logs only the thrown case, under its own fixed id.
 * Every query text and property name comes from AuthorizationHelper.GetLabel, so what is read is
 * set by those labels and not by the method names.
 */
using System;
using System.Text;
using System.Management;
using MusicManager.BackgroundWorkers;
using MusicManager.Extensions.System;

namespace MusicManager.Classes
{
	internal class LicenseKeyGenerator
	{
		public static String GenerateLicenseKey()
		{
			string biosId = GetBiosId();
			string motherBoardId = GetMotherBoardId();
			string windowsSerialId = GetWindowsSerialId();
			string primaryHarddiskId = GetPrimaryHardDiskId();
			string ieee1394Id = GetIEEE1394Id();
			string processorId = GetProcessorId();
			string networkAdapterId = GetNetworkAdapterId();
			string ramId = GetRamId();
			string modelId = GetModelId();
			string softwareId = GetSoftwareId();

			// Values are appended in a different order from the order they were fetched above,
			// namely B, W, M, H, P, F, R, N, X, S. Changing that order or any tag letter changes
			// the key produced for the same machine. For example, if only the BIOS and board
			// values come back, as "ABC" and "XY", the key is "B[ABC]M[XY]".
			var keyBuilder = new StringBuilder();

			if (!String.IsNullOrEmpty(biosId))
				keyBuilder.Append(String.Format("B[{0}]", biosId));

			if (!String.IsNullOrEmpty(windowsSerialId))
				keyBuilder.Append(String.Format("W[{0}]", windowsSerialId));

			if (!String.IsNullOrEmpty(motherBoardId))
				keyBuilder.Append(String.Format("M[{0}]", motherBoardId));

			if (!String.IsNullOrEmpty(primaryHarddiskId))
				keyBuilder.Append(String.Format("H[{0}]", primaryHarddiskId));

			if (!String.IsNullOrEmpty(processorId))
				keyBuilder.Append(String.Format("P[{0}]", processorId));

			if (!String.IsNullOrEmpty(ieee1394Id))
				keyBuilder.Append(String.Format("F[{0}]", ieee1394Id));

			if (!String.IsNullOrEmpty(ramId))
				keyBuilder.Append(String.Format("R[{0}]", ramId));

			if (!String.IsNullOrEmpty(networkAdapterId))
				keyBuilder.Append(String.Format("N[{0}]", networkAdapterId));

			if (!String.IsNullOrEmpty(modelId))
				keyBuilder.Append(String.Format("X[{0}]", modelId));

			if (!String.IsNullOrEmpty(softwareId))
				keyBuilder.Append(String.Format("S[{0}]", softwareId));

			var key = keyBuilder.ToString();

			// Each tag adds three characters, so a key that holds a single value of six characters
			// or fewer, e.g. "P[1234]" at 7 characters, counts as no key and returns empty.
			// "B[ABC]M[XY]" is 11 characters and is kept.
			if (key.Length < 10)
				return string.Empty;

			return key;
		}

		private static string GetProcessorId()
		{
			try {
				var moc = new ManagementObjectSearcher(
					AuthorizationHelper.GetLabel(559));

				// The body returns on its first pass, so only the first result's property is used
				// and any further results are ignored.
				foreach (ManagementObject mo in moc.Get())
				{
					return Convert.ToString(mo[AuthorizationHelper.GetLabel(560)] as string).TrimNullable();
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("3f84784d-69bb-4ee1-b9f1-dc7533eaaf46", exc);
			}
			return string.Empty;
		}

		private static string GetPrimaryHardDiskId()
		{
			try {
				var moc = new ManagementObjectSearcher( 
					AuthorizationHelper.GetLabel(561));

				foreach (ManagementObject mo in moc.Get())
				{
					// Scans every result for the first one whose label 563 property equals label
					// 569, comparing with the current culture and ignoring case, and returns that
					// result's label 568 property. If no result matches, the method returns empty.
					if (AuthorizationHelper.GetLabel(569).Equals(mo[AuthorizationHelper.GetLabel(563)] as string, StringComparison.CurrentCultureIgnoreCase))
					{
						return Convert.ToString(mo[AuthorizationHelper.GetLabel(568)] as string).TrimNullable();
					}
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("55a4135f-eebf-4bc6-ac83-064ba7f5d1bb", exc);
			}

			return string.Empty;
		}

		private static string GetMotherBoardId()
		{
			try
			{
				var moc = new ManagementObjectSearcher(
					AuthorizationHelper.GetLabel(570));

				foreach (ManagementObject mo in moc.Get())
				{
					return Convert.ToString(mo[AuthorizationHelper.GetLabel(571)] as string).TrimNullable();
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("b8078537-f59c-4a87-afdd-5596ea2389c1", exc);
			}

			return string.Empty;
		}

		private static string GetNetworkAdapterId()
		{
			try
			{
				var mc = new ManagementClass(
					AuthorizationHelper.GetLabel(564));
				var moc = mc.GetInstances();

				foreach (ManagementObject mo in moc)
				{
					// If this property is null or is not a Boolean, the cast throws. The catch
					// below then ends the whole search with an empty result instead of trying the
					// next instance.
					if ((Boolean)mo[AuthorizationHelper.GetLabel(565)])
					{
						return Convert.ToString(mo[AuthorizationHelper.GetLabel(566)] as string).TrimNullable();
					}
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("3ed2c407-7c77-4351-8212-10cf2f216a18", exc);
			}

			return string.Empty;
		}

		private static string GetIEEE1394Id()
		{
			try
			{
				var moc = new ManagementObjectSearcher(
					AuthorizationHelper.GetLabel(562));
				foreach (ManagementObject mo in moc.Get())
				{
					// Reads through Properties[...].Value.ToString() rather than Convert.ToString,
					// so a null value throws and the method ends with an empty result.
					return mo.Properties[AuthorizationHelper.GetLabel(563)].Value.ToString().TrimNullable();
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("432c2730-366e-4495-be8f-540cd43893ad", exc);
			}

			return string.Empty;
		}

		private static string GetRamId()
		{
			try
			{
				var moc = new ManagementObjectSearcher(
					AuthorizationHelper.GetLabel(26));

				foreach (ManagementObject mo in moc.Get())
				{
					return Convert.ToString(mo[AuthorizationHelper.GetLabel(571)] as string).TrimNullable();
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("88d99734-8f52-4a60-8539-61064148fad4", exc);
			}

			return string.Empty;
		}

		private static string GetBiosId()
		{
			try
			{
				var moc = new ManagementObjectSearcher(
					AuthorizationHelper.GetLabel(27));

				foreach (ManagementObject mo in moc.Get())
				{
					return Convert.ToString(mo[AuthorizationHelper.GetLabel(571)] as string).TrimNullable();
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("f3dd8ce9-a6d8-4b68-af26-d31c4e9f0ca7", exc);
			}

			return string.Empty;
		}

		private static string GetModelId()
		{
			try
			{
				var moc = new ManagementObjectSearcher(
					AuthorizationHelper.GetLabel(52));

				foreach (ManagementObject mo in moc.Get())
				{
					return Convert.ToString(mo[AuthorizationHelper.GetLabel(56)] as string).TrimNullable();
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("7a25619a-4846-4894-9db2-79efcb5de803", exc);
			}

			return string.Empty;
		}

		private static string GetWindowsSerialId()
		{
			try
			{
				var moc = new ManagementObjectSearcher(
					AuthorizationHelper.GetLabel(31));

				foreach (ManagementObject mo in moc.Get())
				{
					return Convert.ToString(mo[AuthorizationHelper.GetLabel(571)] as string).TrimNullable();
				}
			}
			catch (Exception exc)
			{
				Logger.LogException("dc8a5d3b-542c-456d-818d-a81186d0ac4f", exc);
			}

			return string.Empty;
		}

		private static string GetSoftwareId()
		{
			try
			{
				var val = new byte[1];
				uint ht = 0;

				// Reads every value under this path first and discards them; only the two reads
				// that follow feed the result.
				ReadAllRegistryValuesForConfusion(AuthorizationHelper.GetLabel(555));
				val = RedirectedRegistry.GetByteValue(RegistryBranch.LocalMachine, AuthorizationHelper.GetLabel(555),
					AuthorizationHelper.GetLabel(557));

				ReadAllRegistryValuesForConfusion(AuthorizationHelper.GetLabel(554));
				ht = RedirectedRegistry.GetUIntValue(RegistryBranch.LocalMachine, AuthorizationHelper.GetLabel(555),
					AuthorizationHelper.GetLabel(558));

				// The result is the decimal number followed by the hash code of the Base64 text of
				// the bytes, not the bytes themselves. For example, 7 and a hash of -123 give
				// "7-123". If the byte read returns null, Convert.ToBase64String throws and the
				// method returns empty.
				return string.Format("{0}{1}", ht, Convert.ToBase64String(val).GetHashCode());
			}
			catch (Exception exc)
			{
				Logger.LogException("31a401a9-5fcc-4ed7-86cf-22d4975b3e1e", exc);
			}
			return string.Empty;
		}

		/// <summary>
		/// Opens the given subkey under HKEY_LOCAL_MACHINE and reads each value of each of its
		/// direct child subkeys, discarding every result. A missing path makes OpenSubKey return
		/// null, so the following call throws and is swallowed. A failure on one child skips only
		/// that child.
		/// </summary>
		private static void ReadAllRegistryValuesForConfusion(string path)
		{
			try
			{
				var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);

				foreach (var subKeyName in key.GetSubKeyNames())
				{
					try
					{
						var subKey = key.OpenSubKey(subKeyName);

						foreach (var keyName in subKey.GetValueNames())
						{
							subKey.GetValue(keyName);
						}
					}
					catch
					{ }
				}
			}
			catch
			{
				//this is a confusion somewhat. We dont care about the outcome of this read.
			}
		}
	}
}
