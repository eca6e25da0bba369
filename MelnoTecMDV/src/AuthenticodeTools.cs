using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TorroNix
{
	/// <summary>
	/// Authenticode Toolkit
	/// </summary>
	static class AuthenticodeTools
	{
		/// <summary>
		/// Verifies the signature of a signed file. OS signatures are not supported
		/// </summary>
		/// <param name="hwnd">The window handle to create any UI elements. Set to IntPtr.Zero for no UI</param>
		/// <param name="pgActionID">Pointer to a globally unique identifier for the trust provider action. The function uses this identifier to access
		/// the action's entry points, which perform the actual trust verification. </param>
		/// <param name="pWinTrustData">Pointer to a structure containing data that is passed between the Windows Trust Verification process (WTVP)
		/// components and any third-party functions invoked by the WTVP components at each stage. For valid values, see the Remarks section. </param>
		/// <returns>
		/// 0: success
		/// TRUST_E_NOSIGNATURE: file has no signature
		/// TRUST_E_EXPLICIT_DISTRUST: file was explicitly distrusted by the user
		/// CERT_E_REVOKED: file was revoked by the certitificate
		/// </returns>
		[DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
		static extern uint WinVerifyTrust(
			IntPtr hwnd,
			IntPtr pgActionID,
			IntPtr pWinTrustData);

		/// <summary>
		/// Runs the generic Authenticode verification on one file without UI. Returns the raw
		/// WinVerifyTrust code, where 0 means the signature verified.
		/// </summary>
		static uint WinVerifyTrust(string filename)
		{
			const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "00AAC56B-CD44-11d0-8CC2-00C04FC295EE";
			var actionGuid = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);
			uint returnCode = 0;

			// The native call takes pointers, so the GUID and WINTRUST_DATA are copied into
			// unmanaged buffers. These blocks keep the buffers and the file info alive until
			// WinVerifyTrust returns.
			using (var fileInfo = new WINTRUST_FILE_INFO(filename, Guid.Empty))
			using (var unmanagedGuid = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
			using (var unmanagedData = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
			{
				var data = new WINTRUST_DATA(fileInfo);
				IntPtr pGuid = unmanagedGuid;
				IntPtr pData = unmanagedData;

				Marshal.StructureToPtr(actionGuid, pGuid, true);
				Marshal.StructureToPtr(data, pData, true);
				returnCode = WinVerifyTrust(IntPtr.Zero, pGuid, pData);
			}

			return returnCode;
		}


		/// <summary>
		/// Checks the signature of the file
		/// </summary>
		/// <param name="fileName">File Name</param>
		/// <returns>True if file is trusted</returns>
		public static bool IsTrusted(string fileName)
		{
			// Both checks must pass. The signer name is checked only when WinVerifyTrust returns
			// 0.
			return WinVerifyTrust(fileName) == 0 && IsCertificateTrusted(fileName);
		}

		/// <summary>
		/// Checks whether the file's certificate has a trusted subject
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		static bool IsCertificateTrusted(string fileName)
		{
			// A file whose content is not Authenticode counts as not trusted. The certificate read
			// here is the signer certificate embedded in the file.
			if (X509Certificate2.GetCertContentType(fileName) == X509ContentType.Authenticode)
			{
				using (var cert = new X509Certificate2(fileName))
				{
					// Each RDN of the subject sits on its own line. Only CN entries are compared,
					// in lower case and without quotes. A name equal to either text is
					// accepted.
					string[] rdns = cert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines)
						.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string rdn in rdns)
					{
						string part = rdn.Trim();
						if (!part.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
							continue;

						string commonName = part.Substring(3).Trim().Trim('"').ToLowerInvariant();
						if (commonName == "int-sys-system" || commonName == "melnotec-bs-system")
							return true;
					}
					return false;
				}
			}
			return false;
		}
	}
}
